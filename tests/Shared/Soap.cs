using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Melnotro.Tests
{
    /// <summary>
    /// Posts SOAP 1.1 requests built from plain XML and returns the answer, faults included.
    /// </summary>
    public static class Soap
    {
        public static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>innerXml is the method element's content, in the service's namespace ns.</summary>
        public static XDocument Call(string url, string ns, string method, string innerXml)
        {
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>"
                + "<" + method + " xmlns=\"" + ns + "\">" + innerXml + "</" + method + "></soap:Body></soap:Envelope>";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + ns + method + "\"");
            request.Timeout = 120000;
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream s = request.GetRequestStream())
                s.Write(data, 0, data.Length);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                    throw;
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (Stream s = response.GetResponseStream())
                return XDocument.Load(s);
        }

        /// <summary>The detail element of a fault, or null when the answer is no fault.</summary>
        public static XElement FaultDetail(XDocument answer)
        {
            XElement fault = answer.Root.Element(Env + "Body").Element(Env + "Fault");
            return fault == null ? null : fault.Element("detail");
        }
    }
}
