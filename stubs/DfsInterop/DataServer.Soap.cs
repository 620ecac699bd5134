// Stand-in for the terminal's data server, SOAP side: the same method table and request handling as
// DataServer.cs, with requests and answers as SOAP envelopes, and WSDL, method information and the
// method reference document generated from the table.
//
// A request: <soap:Envelope><soap:Body><Method xmlns="urn:zalnoro:desktopwebservices"><Input>
//   <Header><Identity>session key</Identity><RequestID>id</RequestID><Watch>true</Watch></Header>
//   <Parameters><SecurityText>BHP.ASX</SecurityText></Parameters></Input></Method></soap:Body></soap:Envelope>
// An answer: <MethodResponse><Output><Header><StatusCode/><RequestID/></Header><Result><DataRows>
//   <DataRow><Column>value</Column>...</DataRow></DataRows></Result></Output></MethodResponse>;
// an error is a SOAP fault whose detail holds the error Number and Message.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace DfsCmd
{
    public static partial class DataServer
    {
        public static readonly XNamespace SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        public static readonly XNamespace ServiceNamespace = "urn:zalnoro:desktopwebservices";

        public static string Envelope(XElement body)
        {
            return new XDocument(new XElement(SoapEnvelopeNamespace + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SoapEnvelopeNamespace),
                new XElement(SoapEnvelopeNamespace + "Body", body))).ToString(SaveOptions.DisableFormatting);
        }

        public static string Fault(int number, string message)
        {
            return Envelope(new XElement(SoapEnvelopeNamespace + "Fault",
                new XElement("faultcode", "soap:Server"), new XElement("faultstring", message),
                new XElement("detail", new XElement(ServiceNamespace + "Error", new XElement(ServiceNamespace + "Number", number), new XElement(ServiceNamespace + "Message", message)))));
        }

        static string SoapRows(string name, IEnumerable<XElement> rows, int code, string requestId)
        {
            XNamespace ns = ServiceNamespace;
            return Envelope(new XElement(ns + (name + "Response"), new XElement(ns + "Output",
                new XElement(ns + "Header", new XElement(ns + "StatusCode", code), new XElement(ns + "RequestID", requestId)),
                new XElement(ns + "Result", new XElement(ns + "DataRows", rows)))));
        }

        static IEnumerable<XElement> SoapRowElements(Method method, List<int> rows)
        {
            XNamespace ns = ServiceNamespace;
            lock (s_lock)
                return rows.Select(r => new XElement(ns + "DataRow", method.Columns.Select(c => new XElement(ns + c.Name, Cell(r < 0 ? new Dictionary<string, string>() : method.Rows[r], c.Name) ?? "")))).ToList();
        }

        internal static void ExecuteSoap(MetaDataSoapRequest requester, string requestId, string input)
        {
            SoapReply reply = new SoapReply { Requester = requester, RequestId = requestId };
            XElement call;
            try
            {
                call = XDocument.Parse(input).Descendants(SoapEnvelopeNamespace + "Body").Elements().First();
            }
            catch (Exception e) when (e is XmlException || e is InvalidOperationException)
            {
                reply.Error(ErrorInvalidMethod, "The request is not a SOAP envelope: " + e.Message, "");
                return;
            }
            Dictionary<ushort, object> header = new Dictionary<ushort, object>();
            foreach (XElement e in call.Descendants().Where(e => e.Name.LocalName == "Header").Elements())
            {
                ushort id;
                if (!s_headerIds.TryGetValue(e.Name.LocalName, out id)) continue;
                int number;
                bool flag;
                header[id] = int.TryParse(e.Value, out number) ? number : bool.TryParse(e.Value, out flag) ? (flag ? 1 : 0) : (object)e.Value;
            }
            Dictionary<string, List<string>> parameters = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement e in call.Descendants().Where(e => e.Name.LocalName == "Parameters").Elements())
            {
                if (!parameters.ContainsKey(e.Name.LocalName)) parameters[e.Name.LocalName] = new List<string>();
                parameters[e.Name.LocalName].Add(e.Value);
            }
            Serve(reply, call.Name.LocalName, header, parameters);
        }

        class SoapReply : Reply
        {
            public override void Error(int number, string message, string method)
            {
                Requester.OnResponseSoap(RequestId, StatusFinished, Fault(number, message), true);
            }

            public override void Key(string method, ushort fieldId, string key)
            {
                XElement row = new XElement(ServiceNamespace + "DataRow", new XElement(ServiceNamespace + s_headerIds.First(h => h.Value == fieldId).Key, key));
                Requester.OnResponseSoap(RequestId, StatusFinished, SoapRows(method, new[] { row }, CodeDataReady, RequestId), false);
            }

            public override void Rows(string name, Method method, List<int> rows, int code, int nextRow)
            {
                Requester.OnResponseSoap(RequestId, code == CodeMorePagesFollow ? StatusPart : StatusFinished, SoapRows(name, SoapRowElements(method, rows), code, RequestId), false);
            }

            public override void Update(Method method, int row)
            {
                Requester.OnUpdateSoap(RequestId, StatusWatching, SoapRows(method.Name + "Updates", SoapRowElements(method, new List<int> { row }), CodeWatching, RequestId), row);
            }

            public override void Terminated()
            {
                Requester.OnResponseSoap(RequestId, StatusTerminated, "", false);
            }
        }

        /// <summary>
        /// How a SOAP caller uses a method: its updates method, and the answers it gets when there
        /// is no data or no update yet. Empty for an unknown method.
        /// </summary>
        internal static string MethodInformation(string name)
        {
            Method method = Find(name);
            if (method == null) return "";
            return new XElement("MethodInfo", new XAttribute("name", method.Name), new XAttribute("updateName", method.Name + "Updates"),
                new XAttribute("update", method.Updates ? "true" : "false"), new XAttribute("updateOnly", "false"), new XAttribute("consolidate", "true"),
                new XElement("EmptyData", SoapRows(method.Name, new XElement[0], CodeDataReady, "")),
                new XElement("EmptyUpdate", method.Updates ? SoapRows(method.Name + "Updates", new XElement[0], CodeWatching, "") : "")).ToString();
        }

        /// <summary>WSDL, or the method reference document, for a caller whose password is the desktop token.</summary>
        internal static void Describe(MetaDataSoapRequest requester, string requestId, string password, bool showHidden, string url)
        {
            if (password == null || password != DfsZalnoro.Application.Token)
            {
                new SoapReply { Requester = requester, RequestId = requestId }.Error(ErrorSessionKeyInvalid, "The desktop web services session token is invalid", "");
                return;
            }
            IEnumerable<Method> methods = Methods.Values.Where(m => showHidden || !m.Hidden);
            requester.OnResponseSoap(requestId, StatusFinished, url == null ? MethodReference(methods) : Wsdl(methods, url), false);
        }

        /// <summary>The document that the method reference stylesheet (006) turns into HTML.</summary>
        static string MethodReference(IEnumerable<Method> methods)
        {
            return new XElement("MethodReference", methods.Select(m => new XElement("Method", new XAttribute("Name", m.Name), new XAttribute("Hidden", m.Hidden ? "true" : "false"),
                new XElement("Description", m.Description),
                m.Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name), new XAttribute("Type", p.Type))),
                m.Columns.Select(c => new XElement("Column", new XAttribute("Name", c.Name), new XAttribute("Type", c.Type)))))).ToString();
        }

        static string Wsdl(IEnumerable<Method> methods, string url)
        {
            XNamespace wsdl = "http://schemas.xmlsoap.org/wsdl/", soap = "http://schemas.xmlsoap.org/wsdl/soap/", tns = ServiceNamespace;
            List<string> names = methods.SelectMany(m => m.Updates ? new[] { m.Name, m.Name + "Updates" } : new[] { m.Name }).ToList();
            return new XDocument(new XElement(wsdl + "definitions", new XAttribute("name", "DesktopWebServices"), new XAttribute("targetNamespace", tns.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "wsdl", wsdl), new XAttribute(XNamespace.Xmlns + "soap", soap), new XAttribute(XNamespace.Xmlns + "tns", tns),
                names.SelectMany(n => new[] { new XElement(wsdl + "message", new XAttribute("name", n + "Input")), new XElement(wsdl + "message", new XAttribute("name", n + "Output")) }),
                new XElement(wsdl + "portType", new XAttribute("name", "DesktopWebServicesSoap"), names.Select(n => new XElement(wsdl + "operation", new XAttribute("name", n),
                    new XElement(wsdl + "input", new XAttribute("message", "tns:" + n + "Input")), new XElement(wsdl + "output", new XAttribute("message", "tns:" + n + "Output"))))),
                new XElement(wsdl + "binding", new XAttribute("name", "DesktopWebServicesSoap"), new XAttribute("type", "tns:DesktopWebServicesSoap"),
                    new XElement(soap + "binding", new XAttribute("transport", "http://schemas.xmlsoap.org/soap/http")),
                    names.Select(n => new XElement(wsdl + "operation", new XAttribute("name", n), new XElement(soap + "operation", new XAttribute("soapAction", tns.NamespaceName + "/" + n))))),
                new XElement(wsdl + "service", new XAttribute("name", "DesktopWebServices"), new XElement(wsdl + "port", new XAttribute("name", "DesktopWebServicesSoap"),
                    new XAttribute("binding", "tns:DesktopWebServicesSoap"), new XElement(soap + "address", new XAttribute("location", url + "/SOAP.ASPX")))))).ToString();
        }
    }
}
