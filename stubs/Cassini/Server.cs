/*
 * Stand-in for the Cassini web-server library, which no package registry serves (and Debian's
 * xsp4 does not load under Debian's Mono). Server(port, virtualPath, physicalPath) makes the
 * ASP.NET application's domain with ApplicationHost.CreateApplicationHost; inside that domain an
 * HttpListener on 127.0.0.1 hands every request to HttpRuntime.ProcessRequest through a
 * HttpWorkerRequest over the listener's context. Only Start and Stop are offered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Cassini
{
    public class Server
    {
        private int port;
        private string virtualPath;
        private string physicalPath;
        private Host host;

        public Server(int port, string virtualPath, string physicalPath)
        {
            this.port = port;
            this.virtualPath = virtualPath;
            this.physicalPath = Path.GetFullPath(physicalPath).TrimEnd('/') + "/";
        }

        public void Start()
        {
            host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), virtualPath, physicalPath);
            host.Start(port, virtualPath, physicalPath);
        }

        public void Stop()
        {
            if (host != null)
                host.Stop();
            host = null;
        }
    }

    /// <summary>
    /// Lives in the application's domain and listens for requests there.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        private HttpListener listener;
        private string virtualPath;
        private string physicalPath;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start(int port, string virtualPath, string physicalPath)
        {
            this.virtualPath = virtualPath;
            this.physicalPath = physicalPath;
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            HttpListener l = listener;
            listener = null;
            if (l != null)
                l.Close();
            HttpRuntime.Close();
        }

        private void Listen()
        {
            while (listener != null)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(Process, context);
            }
        }

        private void Process(object state)
        {
            HttpListenerContext context = (HttpListenerContext)state;
            try
            {
                HttpRuntime.ProcessRequest(new Request(context, virtualPath, physicalPath));
            }
            catch (Exception ex)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    Console.Error.WriteLine(ex);
                    context.Response.Close();
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// One request of the listener as ASP.NET reads and answers it.
    /// </summary>
    internal class Request : HttpWorkerRequest
    {
        private HttpListenerContext context;
        private string virtualPath;
        private string physicalPath;
        private bool headersSent;

        public Request(HttpListenerContext context, string virtualPath, string physicalPath)
        {
            this.context = context;
            this.virtualPath = virtualPath;
            this.physicalPath = physicalPath;
        }

        public override string GetUriPath() { return context.Request.Url.AbsolutePath; }
        public override string GetQueryString() { string q = context.Request.Url.Query; return q.Length > 0 ? q.Substring(1) : q; }
        public override string GetRawUrl() { return context.Request.RawUrl; }
        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        public override string GetHttpVersion() { return "HTTP/" + context.Request.ProtocolVersion; }
        public override string GetRemoteAddress() { return context.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return context.Request.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return context.Request.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return context.Request.LocalEndPoint.Port; }
        public override string GetServerName() { return context.Request.Url.Host; }
        public override string GetAppPath() { return virtualPath; }
        public override string GetAppPathTranslated() { return physicalPath; }
        /// <summary>
        /// Path info is always empty here, and the file path is the whole URI path, so /a.aspx/b is
        /// not split. Cassini splits at the first slash after the last dot, giving /a.aspx and /b.
        /// </summary>
        public override string GetFilePath() { return GetUriPath(); }
        public override string GetPathInfo() { return string.Empty; }
        public override string GetFilePathTranslated() { return MapPath(GetFilePath()); }

        public override string MapPath(string path)
        {
            string relative = path.StartsWith(virtualPath) ? path.Substring(virtualPath.Length) : path;
            return Path.Combine(physicalPath, relative.TrimStart('/'));
        }

        public override string GetKnownRequestHeader(int index)
        {
            return context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return context.Request.Headers[name];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> headers = new List<string[]>();
            foreach (string name in context.Request.Headers.AllKeys)
                if (GetKnownRequestHeaderIndex(name) < 0)
                    headers.Add(new string[] { name, context.Request.Headers[name] });
            return headers.ToArray();
        }

        /// <summary>
        /// Every server variable except SERVER_SOFTWARE is empty in this stub, whereas Cassini
        /// fills ALL_RAW and SERVER_PROTOCOL from the request.
        /// </summary>
        public override string GetServerVariable(string name)
        {
            return name == "SERVER_SOFTWARE" ? "Cassini" : string.Empty;
        }

        /// <summary>
        /// Nothing is preloaded, so ASP.NET reads the whole body through ReadEntityBody; Cassini
        /// hands over the body bytes it read along with the headers.
        /// </summary>
        public override byte[] GetPreloadedEntityBody() { return null; }
        public override bool IsEntireEntityBodyIsPreloaded() { return false; }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            return context.Request.InputStream.Read(buffer, 0, size);
        }

        public override int ReadEntityBody(byte[] buffer, int offset, int size)
        {
            return context.Request.InputStream.Read(buffer, offset, size);
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (headersSent)
                return;
            if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
                context.Response.ContentLength64 = long.Parse(value);
            else if (string.Equals(name, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Connection", StringComparison.OrdinalIgnoreCase))
                return;
            else
                context.Response.AddHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            headersSent = true;
            if (length > 0)
                context.Response.OutputStream.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream f = File.OpenRead(filename))
                SendResponseFromFile(f.SafeFileHandle.DangerousGetHandle(), offset, length);
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (FileStream f = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
            {
                byte[] data = new byte[length < 0 ? f.Length - offset : length];
                f.Seek(offset, SeekOrigin.Begin);
                int read = f.Read(data, 0, data.Length);
                SendResponseFromMemory(data, read);
            }
        }

        public override void FlushResponse(bool finalFlush)
        {
            headersSent = true;
            context.Response.OutputStream.Flush();
        }

        public override void EndOfRequest()
        {
            context.Response.Close();
        }
    }
}
