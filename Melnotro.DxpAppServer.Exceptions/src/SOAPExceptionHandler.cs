using System;
using System.IO;
using System.Xml;
using System.Web.Services.Protocols;
using NLog;

namespace Melnotro.DxpAppServer.Exceptions
{
    public class SOAPExceptionHandler : SoapExtension
    {

        private static Logger logger = LogManager.GetCurrentClassLogger();


        Stream oldStream;
        Stream newStream;

        public override object GetInitializer(Type serviceType)
        {
            return null;
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return null;
        }

        public override void Initialize(object initializer)
        {

        }

        public override Stream ChainStream(Stream stream)
        {

            oldStream = stream;
            newStream = new MemoryStream();
            return newStream;
        }

        public override void ProcessMessage(SoapMessage message)
        {

            switch (message.Stage)
            {
                case SoapMessageStage.BeforeSerialize:
                    break;
                case SoapMessageStage.AfterSerialize:
                    // Exception occurred, append exception-details
                    if (message.Exception != null)
                    {
                        InsertExceptionDetails(message.Exception);
                    }
                    newStream.Position = 0;
                    StreamCopy(newStream, oldStream);
                    break;
                case SoapMessageStage.BeforeDeserialize:
                    StreamCopy(oldStream, newStream);
                    newStream.Position = 0;
                    break;
                case SoapMessageStage.AfterDeserialize:
                    break;
                default:
                    throw new ArgumentException("Invalid message stage");
            }
        }

        // This method adds detailed exception info to the
        // soap-fault-response
        private void InsertExceptionDetails(Exception ex)
        {

            // load response soap
            newStream.Position = 0;
            XmlTextReader reader = new XmlTextReader(newStream);
            reader.XmlResolver = null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(reader);

            // create namespace-manager for XPath select
            XmlNamespaceManager mgr = new XmlNamespaceManager(doc.NameTable);
            mgr.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");

            // always use inner exception if available because this is 
            // most probable the one interesting for developers
            if (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            logger.Fatal(ex);

            // get relevant nodes
            XmlNode nodeFault = doc.SelectSingleNode("//soap:Fault", mgr);
            XmlNode nodeFaultstring = doc.SelectSingleNode("//soap:Fault/faultstring", mgr);
            XmlNode nodeFaultdetail = doc.SelectSingleNode("//soap:Fault/detail", mgr);

            // set exception message
            if (nodeFaultstring != null)
            {
                nodeFaultstring.InnerText = ex.Message;
            }

            // create detail node if not already existing
            if (nodeFaultdetail == null)
            {
                nodeFaultdetail = doc.CreateElement("detail");
                nodeFault.AppendChild(nodeFaultdetail);
            }

            // make new nodes; the stack trace stays in the log above and is not sent to the client
            XmlElement nodeExceptionClass = doc.CreateElement("ExceptionClass");
            XmlElement nodeExceptionMessage = doc.CreateElement("ExceptionMessage");
            nodeExceptionMessage.InnerText = ex.Message;
            nodeExceptionClass.InnerText = ex.GetType().Name;

            // append new nodes to detail-node
            nodeFaultdetail.AppendChild(nodeExceptionClass);
            nodeFaultdetail.AppendChild(nodeExceptionMessage);

            // write response soap in _new_ stream
            newStream = new MemoryStream();
            doc.Save(newStream);
        }

        // Copies the contents of one stream into another.
        private void StreamCopy(Stream source, Stream dest)
        {
            StreamReader reader = new StreamReader(source);
            StreamWriter writer = new StreamWriter(dest);
            writer.WriteLine(reader.ReadToEnd());
            writer.Flush();
        }


    }
}
