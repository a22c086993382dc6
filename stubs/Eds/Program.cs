/*
 * Stand-in for the event distribution server (EDS) that the SearchIndexQueue plug-in (Queue.cs)
 * polls over SOAP, because the real server cannot be had. Started as `mono Eds.exe [port]`
 * (default 8087), it listens on 127.0.0.1 at any path and answers the calls Queue builds:
 * RegisterEventChannel, RegisterEventListener, ReadEvents and ProcessEvents, plus SendEvent
 * (ChannelName, Content) to publish an event. Channels, listeners and events are kept in memory.
 * A listener reads the events of its channels it has not acknowledged, oldest first; a message id
 * names the listener and the event, so ProcessEvents (which names no listener) acknowledges one
 * delivery. Faults are answered with HTTP 200, as Queue looks for SOAP-ENV:FaultCode in the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Mono.Unix;
using Mono.Unix.Native;

namespace Eds
{
    class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";

        private class Event
        {
            public int Id;
            public string Channel;
            public string Content;
        }

        private class Listener
        {
            public string Name;
            public List<string> Channels = new List<string>();
            public HashSet<int> Acknowledged = new HashSet<int>();
        }

        private static List<string> channels = new List<string>();
        private static List<Listener> listeners = new List<Listener>();
        private static List<Event> events = new List<Event>();

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8087;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            // Queue calls eds.<DomainName> (DomainName localhost:<port>), and HttpListener answers only the
            // host names of its prefixes: eds.localhost is added where it names this machine (/etc/hosts).
            if (Loopback("eds.localhost"))
                listener.Prefixes.Add(string.Format("http://eds.localhost:{0}/", port));
            listener.Start();
            new Thread(() => Listen(listener)) { IsBackground = true }.Start();
            Console.WriteLine("Eds started on 127.0.0.1:{0}; press Enter or send SIGINT/SIGTERM to stop.", port);

            // A line on standard input stops the server; a closed input leaves it to the signals.
            ManualResetEvent stop = new ManualResetEvent(false);
            new Thread(() => { if (Console.In.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
            new Thread(() => { UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) }); stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();

            listener.Close();
        }

        // One request at a time, so the state needs no lock.
        private static void Listen(HttpListener listener)
        {
            while (true)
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
                XElement body;
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.XmlResolver = null;
                    request.Load(context.Request.InputStream);
                    XmlElement call = request.GetElementsByTagName("Body", Soap.NamespaceName)
                        .Cast<XmlNode>().SelectMany(b => b.ChildNodes.OfType<XmlElement>()).First();
                    body = new XElement(Tempuri + (call.LocalName + "Response"), Answer(call));
                }
                catch (Exception ex)
                {
                    body = new XElement(Soap + "Fault",
                        new XElement(Soap + "FaultCode", "SOAP-ENV:Client"),
                        new XElement(Soap + "FaultString", ex.Message));
                }
                XDocument reply = new XDocument(new XElement(Soap + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "SOAP-ENV", Soap.NamespaceName),
                    new XElement(Soap + "Body", body)));
                try
                {
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    using (XmlWriter w = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                        reply.Save(w);
                    context.Response.Close();
                }
                catch
                {
                }
            }
        }

        private static object[] Answer(XmlElement call)
        {
            switch (call.LocalName)
            {
                case "RegisterEventChannel":
                    string channel = Value(call, "ChannelName");
                    if (channel == "")
                        throw new Exception("ChannelName is empty");
                    if (!channels.Contains(channel))
                        channels.Add(channel);
                    return new object[0];

                case "RegisterEventListener":
                    string name = Value(call, "ListenerName");
                    List<string> names = Items(call, "ChannelNames");
                    if (name == "")
                        throw new Exception("ListenerName is empty");
                    names.ForEach(c => CheckChannel(c));
                    Listener l = listeners.Find(x => x.Name == name);
                    if (l == null)
                        listeners.Add(l = new Listener { Name = name });
                    l.Channels.AddRange(names.Except(l.Channels));
                    return new object[0];

                case "SendEvent":
                    Event e = new Event { Id = events.Count + 1, Channel = CheckChannel(Value(call, "ChannelName")), Content = Value(call, "Content") };
                    events.Add(e);
                    return new object[] { new XElement(Tempuri + "EventId", e.Id) };

                case "ReadEvents":
                    Listener reader = FindListener(Value(call, "ListenerName"));
                    int count = int.Parse(Value(call, "MessageCount"));
                    int number = listeners.IndexOf(reader);
                    return new object[] { new XElement(Tempuri + "Messages",
                        events.Where(x => reader.Channels.Contains(x.Channel) && !reader.Acknowledged.Contains(x.Id)).Take(count)
                        .Select(x => new XElement(Tempuri + "item",
                            new XElement(Tempuri + "id", number + "." + x.Id),
                            new XElement(Tempuri + "channel", x.Channel),
                            new XElement(Tempuri + "content", x.Content)))) };

                case "ProcessEvents":
                    // Every id is checked before any is acknowledged.
                    List<KeyValuePair<Listener, int>> acks = Items(call, "MessageIds").Select(id =>
                    {
                        string[] parts = id.Split('.');
                        int ln, en;
                        if (parts.Length != 2 || !int.TryParse(parts[0], out ln) || !int.TryParse(parts[1], out en)
                            || ln < 0 || ln >= listeners.Count || en < 1 || en > events.Count)
                            throw new Exception("Unknown message id: " + id);
                        return new KeyValuePair<Listener, int>(listeners[ln], en);
                    }).ToList();
                    acks.ForEach(a => a.Key.Acknowledged.Add(a.Value));
                    return new object[0];
            }
            throw new Exception("Unknown action: " + call.LocalName);
        }

        private static XmlElement Child(XmlElement call, string name)
        {
            XmlElement e = call.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == name);
            if (e == null)
                throw new Exception(name + " is missing");
            return e;
        }

        private static string Value(XmlElement call, string name)
        {
            return Child(call, name).InnerText;
        }

        private static List<string> Items(XmlElement call, string name)
        {
            return Child(call, name).ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == "item").Select(x => x.InnerText).ToList();
        }

        private static bool Loopback(string host)
        {
            try
            {
                return Dns.GetHostAddresses(host).DefaultIfEmpty(IPAddress.Any).All(IPAddress.IsLoopback);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        private static string CheckChannel(string name)
        {
            if (!channels.Contains(name))
                throw new Exception("Unknown channel: " + name);
            return name;
        }

        private static Listener FindListener(string name)
        {
            Listener l = listeners.Find(x => x.Name == name);
            if (l == null)
                throw new Exception("Unknown listener: " + name);
            return l;
        }
    }
}
