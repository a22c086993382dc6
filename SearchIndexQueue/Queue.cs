/*
 * Pulls index commands from a remote SOAP event service and applies them to the search Manager, as
 * a SearchEnginePlugin that the host initialises, ticks through Action and terminates. Init reads
 * the channel, listener and pool settings, resolves the service URL from a local credentials
 * profile or the DomainName setting, and registers the channel and listener. Each Action call
 * re-checks registration, reads up to poolSize events, turns each matching item's JSON content
 * into a Manager call, then acknowledges the collected event ids. Init, Action and Terminate all
 * hold ActionLock, so a tick never overlaps initialisation or termination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using SearchEngine;
using System.Web.Script.Serialization;

namespace SearchIndexQueue
{
    public class Queue : SearchEnginePlugin
    {
        private const string C_EDS_URL = 
            "http://eds.$domain/?cls=soap";
        private object ActionLock = new object();

        private string channelName;
        private string listenerName;
        private string PCName;
        private string XAppId;
        private string XAppName;
        private string EDSURL;
        /// <summary>
        /// Parsed from EventPoolSize and sent as MessageCount; it stays 0 when the setting is
        /// missing or not a number.
        /// </summary>
        private int poolSize;

        //--------------------------------------
        private bool registerEventChannel_OK;
        /// <summary>
        /// These flags persist across ticks, so checkRegistration only calls the service for steps
        /// that have not yet succeeded.
        /// </summary>
        private bool registerEventListener_OK;

        private SOAPClient client;
        private Manager FManager;
        /// <summary>
        /// Event ids awaiting acknowledgement. NotifyEvent keeps them unique, and they are cleared
        /// only after a fault-free ProcessEvents reply, so unacknowledged ids are resent on later
        /// ticks.
        /// </summary>
        private List<string> notifyEventIds =
            new List<string>();
        //--------------------------------------
        #region XML builder
        private XmlElement newdoc(string rootElement)
        {
            // Each request gets its own XmlDocument; SOAPClient.Invoke serialises the whole owner
            // document, so the root returned here must be the document element.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(rootElement);
            doc.AppendChild(root);
            return root;
        }

        private XmlElement addnode(XmlElement root, string name)
        {
            XmlElement node = root.OwnerDocument.CreateElement(name);
            root.AppendChild(node);
            return node;
        }

        private XmlElement addnode(XmlElement root, string name, string value)
        {
            XmlElement node = root.OwnerDocument.CreateElement(name);
            node.InnerText = value;
            root.AppendChild(node);
            return root;
        }
        #endregion
        #region Document processing
        private Document buildIndexDoc(EDSDocument doc)
        {
            List<DocumentField> docfields = new List<DocumentField>();
            foreach (KeyValuePair<string, string> d in doc.SearchFields)
            {
                docfields.Add(new DocumentField(d.Key, d.Value));
            }
            Document rv = new Document();
            rv.Fields = docfields.ToArray<DocumentField>();
            return rv;
        }

        private void DeliverDocument(string docbody)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // The content is deserialised from JSON into EDSDocument; a malformed body throws
            // here, and ProcessEDSItem catches and logs the exception.
            EDSDocument doc = serializer.Deserialize<EDSDocument>(docbody);

            // Object type and method name are matched case-insensitively, so "AddDocument" and
            // "adddocument" both reach Manager.AddDocument; unrecognised names fall through with
            // no effect.
            switch (doc.ObjectType.ToLower())
            {
                case "indexdocument":
                    switch (doc.MethodName.ToLower())
                    {
                        case "adddocument":
                            FManager.AddDocument(doc.SearchIndexName, buildIndexDoc(doc));
                            break;
                        case "deletedocument":
                            FManager.RemoveDocument(doc.SearchIndexName, doc.KeyField);
                            break;
                        case "closeindex":
                            FManager.CloseIndex(doc.SearchIndexName);
                            break;
                        case "deleteindex":
                            FManager.DeleteIndex(doc.SearchIndexName);
                            break;
                    }
                    break;

                // Schema messages are accepted but do nothing, yet the caller still acknowledges
                // their event ids.
                case "indexschema":
                    break;
            }
        }
        private void NotifyEvent(string id)
        {
            if (!notifyEventIds.Contains(id))
                notifyEventIds.Add(id);
        }

        private void ProcessEDSItem(XmlNode item)
        {
            string docbody = "";
            string eventID = "";
            string chname = "";

            foreach (XmlNode e in item)
            {
                switch (e.Name.ToLower())
                {
                    case "content":
                        docbody = e.InnerText;
                        break;
                    case "id":
                        eventID = e.InnerXml;
                        break;
                    case "channel":
                        chname = e.InnerXml;
                        break;
                }
            }

            // Items for another channel, or with empty content, are skipped and never
            // acknowledged.
            if (chname == channelName && docbody != "")
            {
                // A delivery failure is logged rather than rethrown, and the id is still queued
                // below, so a failing event is acknowledged just like a delivered one.
                try
                {
                    DeliverDocument(docbody);
                }
                catch (Exception ex)
                {
                    FManager.LogMessage(string.Format("Event {0} not delivered: {1} {2}", eventID, ex.Message, docbody));
                }
                if (eventID != "")
                    NotifyEvent(eventID);
            }
        }

        private void ProcessEDSMessages(XmlNodeList messages)
        {
            foreach (XmlNode m in messages)
            {
                foreach (XmlNode n in m.ChildNodes)
                {
                    if (n.Name.ToLower() == "item")
                        ProcessEDSItem(n);
                }
            }
        }


        #endregion
        #region Soap interface
        private void ReadEvents()
        {
            XmlElement  request = newdoc("ReadEvents");
            addnode(request, "MessageCount", poolSize.ToString());
            addnode(request, "ListenerName", listenerName);
            addnode(request, "XAppId", XAppId);
            addnode(request, "XAppName", XAppName);
            addnode(request, "ComputerName", PCName);

            XmlDocument response = client.Invoke(request);
            // A reply that contains a SOAP-ENV:FaultCode element counts as a failure, and its
            // messages are not processed; the match is on the prefixed tag name.
            if (response.GetElementsByTagName("SOAP-ENV:FaultCode").Count < 1)
            {
                ProcessEDSMessages(response.GetElementsByTagName("Messages"));
            }
        }

        private void FlushEvents()
        {
            // Nothing is sent when no ids are pending, so an idle tick makes only the ReadEvents
            // call.
            if (notifyEventIds.Count > 0)
            {
                XmlElement request = newdoc("ProcessEvents");
                XmlElement ids = addnode(request, "MessageIds");
                foreach (string eachid in notifyEventIds)
                    addnode(ids, "item", eachid);
                XmlDocument response = client.Invoke(request);
                // On a fault the list is kept, and the same ids are sent again on the next tick
                // together with any new ones.
                if (response.GetElementsByTagName("SOAP-ENV:FaultCode").Count < 1)
                    notifyEventIds.Clear();
            }
        }

        private bool RegisterEventChannel()
        {
            XmlElement request = newdoc("RegisterEventChannel"); 
            addnode(request, "ChannelName", channelName);
            XmlDocument response = client.Invoke(request);
            return (response.GetElementsByTagName("SOAP-ENV:FaultCode").Count < 1);
        }

        private bool RegisterEventListener()
        {
            XmlElement request = newdoc("RegisterEventListener");
            addnode(request, "ListenerName", listenerName);
            XmlElement channelNames = addnode(request, "ChannelNames");
            addnode(channelNames, "item", channelName);
            XmlDocument response = client.Invoke(request);
            return (response.GetElementsByTagName("SOAP-ENV:FaultCode").Count < 1);
        }

        /// <summary>
        /// The listener is registered only after the channel succeeds. Trace: with both flags
        /// false, RegisterEventChannel runs; if it succeeds, RegisterEventListener follows. If it
        /// faults, the listener flag is forced to false and both steps are retried on the next
        /// call. With the channel flag true and the listener flag false, only the listener is
        /// retried.
        /// </summary>
        private bool checkRegistration()
        {
            
            bool rv = registerEventChannel_OK && registerEventListener_OK;
            if (!rv)
            {
                rv = registerEventChannel_OK;
                if (!rv)
                    registerEventChannel_OK = RegisterEventChannel();
                rv = !registerEventChannel_OK;
                if (!rv)
                    registerEventListener_OK = RegisterEventListener();
                else
                    registerEventListener_OK = false;
            }
            return registerEventChannel_OK && registerEventListener_OK;
        }
        #endregion


        public bool Init(System.Collections.Hashtable config, Manager searchManager)
        {
            lock (ActionLock)
            {
                channelName = config["ChannelName"] as string;
                PCName = System.Environment.MachineName;
                // Example: on machine HOST with ListenerName "idx" the listener is HOST-idx, so
                // each machine gets its own listener.
                listenerName = PCName + "-" + config["ListenerName"];
                Int32.TryParse(config["EventPoolSize"] as string, out poolSize);
                XAppId = config["XAppId"] as string;
                XAppName = config["XAppName"] as string;

                #region Init EDS Url
                string ProfileName = (config["ProfileName"] as string);
                EDSURL = "";

                // The profile header is matched case-insensitively after stripping carriage
                // returns, using a default when ProfileName is empty. The first domain= line
                // before the next [section] header supplies the domain. Otherwise, DomainName from
                // config is used.
                if (System.IO.File.Exists("C:\\Cynovio\\System\\LocalCredentials.ini"))
                {
                    if (string.IsNullOrEmpty(ProfileName)) ProfileName = "MelnotroLive";
                    ProfileName = ("[" + ProfileName + "]").ToLower();
                    bool inProfile = false;
                    List<string> lines = 
                        new List<string>(
                            System.IO.File.ReadAllText("C:\\Cynovio\\System\\LocalCredentials.ini")
                            .Split('\n'));
                    foreach (string line in lines)
                    {
                        string xline = line.Replace("\r", "");
                        if (!inProfile)
                            inProfile = xline.ToLower() == ProfileName;
                        else
                        {
                            if (xline.StartsWith("["))
                                break;
                            if (xline.ToLower().StartsWith("domain="))
                            {
                                EDSURL = 
                                    C_EDS_URL.Replace("$domain",
                                    xline.Substring(@"domain=".Length));
                                break;
                            }

                        }
                    }
                }
                if (EDSURL == "") //load it from the configuration
                    EDSURL = C_EDS_URL.Replace("$domain", 
                        config["DomainName"] as string);

                // Logged through the static Manager instance because FManager has not been
                // assigned yet at this point.
                SearchEngine.Manager.Instance.LogMessage(InfoString());
                #endregion

                FManager = searchManager;

                client = new SOAPClient(EDSURL);
                // Only the channel flag is reset; because checkRegistration re-registers the
                // listener whenever the channel call succeeds, both are registered afresh, and the
                // result becomes Init's return value.
                registerEventChannel_OK = false;
                return checkRegistration();
            }
        }
        public string InfoString()
        {
            string info = "<channel>{0}</channel> <PCName>{1}</PCName> " +
                "<Listener>{2}</Listener> <AppID>{3}</AppID> <EDS>{4}</EDS>";
            return string.Format(info, channelName, PCName, listenerName, XAppId, EDSURL);
        }

        public void Action(object state)
        {
            
            lock (ActionLock)
            {
                // A null client means Init has not run or Terminate has, so the tick does nothing.
                // Reading comes before flushing so that ids gathered now are acknowledged in the
                // same tick.
                if ((client != null)&&checkRegistration())
                {
                    ReadEvents();
                    FlushEvents();
                }
            }
        }


        public void Terminate()
        {
            lock (ActionLock)
            {
                // Once the client is cleared, later Action calls skip all work; registration flags
                // and pending ids are left unchanged.
                client = null;
                FManager = null;
            }
        }

    }

    #region SOAP Support

    /// <summary>
    /// A minimal SOAP client built on WebClient; it posts a body element inside a fixed envelope
    /// and returns the reply as an XmlDocument.
    /// </summary>
    internal class SOAPClient : System.Net.WebClient
    {
        private Uri FUrl;
        public SOAPClient(string AUrl)
        {
            FUrl = new Uri(AUrl);
        }
        public XmlDocument Invoke(System.Xml.XmlElement xmlbody)
        {
            // Headers are replaced on every call so values from the previous request do not
            // accumulate; SOAPAction carries the root element name, such as ReadEvents.
            this.Headers = new System.Net.WebHeaderCollection();
            this.Headers.Add("Content-Type", "text/xml; charset=utf-8");
            this.Headers.Add("SOAPAction", xmlbody.Name);
            this.Headers.Add("Accept-Encoding", "gzip, deflate");

            String msginput = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
            "<SOAP-ENV:Envelope xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
            "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n" +
            "xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n" +
            "<SOAP-ENV:Body xmlns=\"http://tempuri.org/\">\r\n";

            const String msgend = "</SOAP-ENV:Body></SOAP-ENV:Envelope>";

            // The whole owner document is embedded inside Body, whose default namespace
            // declaration applies to the unprefixed request elements. A transport or HTTP error
            // surfaces as a WebException from UploadString, and Action does not catch it.
            String reply = this.UploadString(FUrl, msginput + 
                xmlbody.OwnerDocument.InnerXml + msgend);

            XmlDocument rv = new XmlDocument();
            // With no resolver set, LoadXml does not fetch external DTDs or entities referenced in
            // the reply.
            rv.XmlResolver = null;
            rv.LoadXml(reply);
            return rv;
        }
        /// <summary>
        /// Turns on gzip and deflate decompression, so compressed replies permitted by the
        /// Accept-Encoding header are unpacked before UploadString returns them.
        /// </summary>
        protected override System.Net.WebRequest GetWebRequest(Uri address)
        {
            System.Net.HttpWebRequest rv = 
                (System.Net.HttpWebRequest)base.GetWebRequest(address);
            rv.AutomaticDecompression = System.Net.DecompressionMethods.GZip 
                | System.Net.DecompressionMethods.Deflate;
            return rv;
        }

    }

    #endregion
}
