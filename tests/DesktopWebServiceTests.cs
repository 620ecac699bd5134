/*
 * Starts one service instance for the whole class on a fixed loopback port from a settings XML
 * string, sends it HTTP requests, and stops it at class cleanup. Every test shares the static
 * service and HttpClient, so Start must run before any test reads Url. SOAP calls that need a
 * session first get a key from ZalnoroSessionStart and put it in the header's Identity element.
 * The watch test pushes values with DataServer.Publish and reads them back through the matching
 * Updates method.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using DfsCmd;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using QuaveTix;

namespace Enterprise.Tests {
    /// <summary>003's service started as the terminal starts it, asked over loopback HTTP.</summary>
    [TestClass]
    public class DesktopWebServiceTests {
        const int Port = 52300;
        /// <summary>
        /// Set only in Start; Url reads it, so every helper fails with a null reference if class
        /// initialization has not run.
        /// </summary>
        static ZalnoroDesktopWebService s_service;
        static readonly HttpClient s_http = new HttpClient();
        static string Url { get { return s_service.Url; } }
        /// <summary>
        /// Query string for the WSDL and method reference pages, with the application token as pw;
        /// the WSDL test shows that a wrong pw gives a 500 answer.
        /// </summary>
        static string Credentials { get { return "un=u&cp=c&pw=" + DfsZalnoro.Application.Token + "&svc=zalnoro&svr=&sh=0&at=DesktopWebServicesSessionToken"; } }

        [ClassInitialize]
        public static void Start(TestContext context) {
            s_service = new ZalnoroDesktopWebService();
            string error;
            // Start returns false and fills error when it cannot start, and the assert shows that
            // message.
            Assert.IsTrue(s_service.Start("<ZalnoroDesktopWs port=\"" + Port + "\" noUpdateTimeout=\"1\"/>", out error), error);
        }

        [ClassCleanup]
        public static void Stop() {
            string error;
            // The error from Stop is not checked, so a failed stop does not fail the run.
            s_service.Stop(out error);
        }

        static HttpResponseMessage Get(string path) {
            // Blocks on the async call; the status code is not checked here, so each caller
            // asserts it.
            return s_http.GetAsync(Url + path).Result;
        }

        static HttpResponseMessage Soap(string method, string header, string parameters = "") {
            // Header and parameters go in as raw XML, unescaped, so callers pass well-formed
            // fragments: Soap("NoSuchGet", "<Identity>k</Identity>") puts
            // <Input><Header><Identity>k</Identity></Header><Parameters></Parameters></Input>
            // inside a NoSuchGet element.
            string envelope = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + method + " xmlns=\"urn:zalnoro:desktopwebservices\"><Input><Header>" + header +
                "</Header><Parameters>" + parameters + "</Parameters></Input></" + method + "></soap:Body></soap:Envelope>";
            return s_http.PostAsync(Url + "/SOAP.ASPX", new StringContent(envelope, Encoding.UTF8, "text/xml")).Result;
        }

        static string Text(HttpResponseMessage response) {
            return response.Content.ReadAsStringAsync().Result;
        }

        static string SessionKey() {
            string answer = Text(Soap("ZalnoroSessionStart", "", "<Password>" + DfsZalnoro.Application.Token + "</Password>"));
            // Takes the text between the first Identity tags: for "<Identity>abc</Identity>" start
            // lands just past the opening tag and the length is the closing tag's index minus
            // start, giving "abc"; a reply without the tags makes Substring throw and fails the
            // calling test.
            int start = answer.IndexOf("<Identity>") + "<Identity>".Length;
            return answer.Substring(start, answer.IndexOf("</Identity>") - start);
        }

        [TestMethod]
        public void SettingsPortIsHonouredAndLandingPageServed() {
            // No trailing slash, since every path appended to Url starts with "/".
            Assert.AreEqual("http://127.0.0.1:" + Port, Url);
            HttpResponseMessage response = Get("/");
            Assert.AreEqual(HttpStatusCode.OK, response.StatusCode);
            StringAssert.Contains(Text(response), "/SOAP.ASPX");
        }

        [TestMethod]
        public void WsdlNamesTheMethods() {
            string wsdl = Text(Get("/WSDL.ASPX?" + Credentials));
            StringAssert.Contains(wsdl, "<wsdl:operation name=\"PricingQuoteExGet\"");
            StringAssert.Contains(wsdl, Url + "/SOAP.ASPX");
            // The same request with a wrong password must give a 500 answer instead of a WSDL.
            Assert.AreEqual(HttpStatusCode.InternalServerError, Get("/WSDL.ASPX?un=u&cp=c&pw=wrong&svc=zalnoro&svr=&sh=0&at=x").StatusCode);
        }

        [TestMethod]
        public void SoapRequestGivesRowsOrAFault() {
            string key = SessionKey();
            HttpResponseMessage response = Soap("PricingQuoteExGet", "<Identity>" + key + "</Identity>", "<SecurityText>ANZ.ASX</SecurityText>");
            Assert.AreEqual(HttpStatusCode.OK, response.StatusCode);
            StringAssert.Contains(Text(response), "<SecurityCode>ANZ</SecurityCode>");

            // An unknown method gives a 500 answer whose fault string names the method in
            // brackets.
            response = Soap("NoSuchGet", "<Identity>" + key + "</Identity>");
            Assert.AreEqual(HttpStatusCode.InternalServerError, response.StatusCode);
            StringAssert.Contains(Text(response), "<faultstring>Invalid method [NoSuchGet]</faultstring>");
        }

        [TestMethod]
        public void WatchedMethodHandsOutPublishedUpdates() {
            // Watch is set, and this same header, RequestID included, is sent to the Updates call
            // below.
            string header = "<Identity>" + SessionKey() + "</Identity><RequestID>watch-1</RequestID><Watch>true</Watch>";
            StringAssert.Contains(Text(Soap("PricingQuoteExtraGet", header, "<SecurityText>CBA.ASX</SecurityText>")), "<ShortSold>120000</ShortSold>");
            // Straight after the first answer nothing has been published, so the Updates call
            // gives an empty DataRows element.
            StringAssert.Contains(Text(Soap("PricingQuoteExtraGetUpdates", header)), "<DataRows />");

            // Two values for the same row and field: the next Updates call must hold only the
            // later value, 130000, and not 125000.
            DataServer.Publish("PricingQuoteExtraGet", "CBA", "ShortSold", "125000");
            DataServer.Publish("PricingQuoteExtraGet", "CBA", "ShortSold", "130000");
            string updates = Text(Soap("PricingQuoteExtraGetUpdates", header));
            StringAssert.Contains(updates, "<ShortSold>130000</ShortSold>");
            Assert.IsFalse(updates.Contains("125000"));
        }

        [TestMethod]
        public void DataLaterThanTheBlockTimeComesWithTheNextCall() {
            // The service's no-data block time is 1 s; this method answers after 2 s.
            string header = "<Identity>" + SessionKey() + "</Identity><RequestID>late-1</RequestID>";
            // The data is not ready within the block time, so the first call comes back with empty
            // DataRows.
            string first = Text(Soap("SecurityConsensusEstimatesForecastPeriodTypeGet", header));
            StringAssert.Contains(first, "<DataRows />");
            // About 1 s spent blocked in the first call plus 1.5 s here comes to roughly 2.5 s,
            // past the method's 2 s delay, so the second call finds the row.
            System.Threading.Thread.Sleep(1500);
            StringAssert.Contains(Text(Soap("SecurityConsensusEstimatesForecastPeriodTypeGet", header)), "<ForecastPeriodType>A</ForecastPeriodType>");
        }

        [TestMethod]
        public void MethodReferenceIsAnHtmlPage() {
            // C%23 is the URL encoding of C#, which the heading echoes.
            HttpResponseMessage response = Get("/Documentation/MethodReference.ASPX?" + Credentials + "&mrt=C%23");
            Assert.AreEqual(HttpStatusCode.OK, response.StatusCode);
            StringAssert.Contains(Text(response), "<h1>LOCAL Method Reference (C#)</h1>");
        }

        [TestMethod]
        public void ImagesAreServedFromTheImagesFolderOnly() {
            Directory.CreateDirectory("images");
            File.WriteAllText(Path.Combine("images", "logo.png"), "image bytes");
            // secret.txt sits beside the images folder, so ".." plus secret.txt taken from inside
            // images points at it, and the endpoint must give null for it.
            File.WriteAllText("secret.txt", "outside");
            Assert.AreEqual("image bytes", Text(Get("/images/logo.png")));
            // Over HTTP the route already stops "..", so the endpoint's own check is asked directly.
            Assert.IsNull(new ZalnoroRestWcf().WebGetImage(Path.Combine("..", "secret.txt")));
        }
    }
}
