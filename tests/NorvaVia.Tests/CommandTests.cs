/*
 * Sends JSON messages to the message handler that the container from NorvaViaApp resolves, and
 * checks the JSON replies. Each message picks its target with "lcs-application-name": "norvavia"
 * is asked through request_type and "boxsmartcard" through command. The smart-card test makes two
 * certificates with openssl in a fresh folder, then lists, signs and verifies against them. The
 * error test counts metric files before and after a batch of bad messages. The last test starts
 * the container's services and the local web server, and sends the same kind of requests over HTTP
 * on loopback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using NorvaVia.Abstractions;
using Solnoto.Commands;
using Xunit;

namespace NorvaVia.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// A new container is built for every call, so no container state carries from one message
        /// to the next. Process environment variables and files written by earlier calls still
        /// carry over.
        /// </summary>
        private static string Handle(string message) => NorvaViaApp.Build().GetInstance<IMilarenMessageHandler>().Handle(message);

        [Fact]
        public void DefaultApplicationsComeFromTheAssociations()
        {
            // The extension list mixes a bare name, a dotted name and one with no association, all
            // comma-separated in a single field.
            var response = JObject.Parse(Handle("{\"lcs-application-name\":\"norvavia\",\"request_type\":\"get_default_application\",\"extension\":\"docx,.txt,xyz\"}"));

            Assert.Equal("get_default_application", (string)response["response_type"]);
            // The reply's default_application_name is an array of one-property objects. Flattening
            // it gives a dictionary keyed by each extension exactly as sent, so "docx" and ".txt"
            // keep or lack the dot as given.
            var names = ((JArray)response["default_application_name"]).Cast<JObject>().Select(o => o.Properties().Single()).ToDictionary(p => p.Name, p => (string)p.Value);
            Assert.Equal("LibreOffice Writer", names["docx"]);
            Assert.Equal("Text Editor", names[".txt"]);
            // An extension with no association still gets an entry, holding an empty string rather
            // than being left out.
            Assert.Equal(string.Empty, names["xyz"]);
        }

        [Fact]
        public void SmartCardListsItsIdentitiesAndSignsWithTheirKeys()
        {
            var card = NorvaViaApp.NewFolder();
            // Both certificates are self-signed for two days, one RSA 2048 and one EC P-256. The
            // -nodes option leaves their private keys unencrypted next to them in the folder.
            Openssl($"req -x509 -newkey rsa:2048 -nodes -keyout {card}/alice.key -out {card}/alice.crt -days 2 -subj /CN=Alice");
            Openssl($"req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -keyout {card}/bob.key -out {card}/bob.crt -days 2 -subj /CN=Bob");
            // The folder reaches the smart-card requests through a process-wide variable that is
            // never reset, so later tests in the same process see it as well.
            System.Environment.SetEnvironmentVariable("MILAREN_SMARTCARD_DIR", card);

            var identities = (JObject)JObject.Parse(Handle("{\"lcs-application-name\":\"boxsmartcard\",\"command\":\"listIdentities\"}"))["identities"];
            var algorithms = JObject.Parse(Handle("{\"lcs-application-name\":\"boxsmartcard\",\"command\":\"supportedAlgorithms\"}"))["algorithms"];
            // Alice's certificate is picked by subject from the base64 "certificate" values. Its
            // Thumbprint then serves as the identityID of the signHash request.
            var alice = identities.Properties().Select(p => new X509Certificate2(Convert.FromBase64String((string)p.Value["certificate"]))).Single(c => c.Subject == "CN=Alice");
            // The signed value is the 32-byte SHA-256 digest of {1, 2, 3}, sent as base64 together
            // with its algorithm name.
            var hash = SHA256.Create().ComputeHash(new byte[] { 1, 2, 3 });
            var signed = JObject.Parse(Handle("{\"lcs-application-name\":\"boxsmartcard\",\"command\":\"signHash\",\"identityID\":\"" + alice.Thumbprint
                + "\",\"hash\":\"" + Convert.ToBase64String(hash) + "\",\"hashAlgorithm\":\"SHA256\"}"));

            // The count of 2 matches the two key pairs written to the folder, one per certificate.
            Assert.Equal(2, identities.Count);
            Assert.Contains(algorithms, a => (string)a["encryptionAlgorithm"] == "ECDSA" && (string)a["OID"] == "1.2.840.10045.4.3.2");
            // Verifying with Alice's public key and PKCS#1 v1.5 padding only succeeds if the
            // handler signed the given digest itself with alice.key.
            Assert.True(((RSA)alice.PublicKey.Key).VerifyHash(hash, Convert.FromBase64String((string)signed["signatureValue"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            // No thumbprint equals "00", so the whole reply is the compact IdentityNotFound
            // object, compared as an exact string.
            Assert.Equal("{\"errorMessage\":\"IdentityNotFound\"}", Handle("{\"lcs-application-name\":\"boxsmartcard\",\"command\":\"signHash\",\"identityID\":\"00\",\"hash\":\"" + Convert.ToBase64String(hash) + "\",\"hashAlgorithm\":\"SHA256\"}"));
        }

        [Fact]
        public void MistakesAnswerTheErrorJsonAndRecordTheExceptionMetric()
        {
            // A single container and handler serve all five messages below.
            var container = NorvaViaApp.Build();
            var metrics = container.GetInstance<INorvaViaEnvironment>().GetMetricDataBasePath();
            // Files already present are counted first, so metrics left by other tests don't
            // satisfy the check. A missing folder counts as zero.
            var before = Directory.Exists(metrics) ? Directory.GetFiles(metrics, "*.json").Length : 0;
            var handler = container.GetInstance<IMilarenMessageHandler>();

            // An unknown application, or an unknown request_type for norvavia, answers an empty
            // string. Boxsmartcard instead answers error JSON.
            Assert.Equal(string.Empty, handler.Handle("{\"lcs-application-name\":\"nothere\",\"request_type\":\"get_default_application\"}"));
            Assert.Equal(string.Empty, handler.Handle("{\"lcs-application-name\":\"norvavia\",\"request_type\":\"fly\"}"));
            Assert.Equal("{\"errorMessage\":\"UnknownCommand\"}", handler.Handle("{\"lcs-application-name\":\"boxsmartcard\",\"command\":\"fly\"}"));
            Assert.Equal("{\"errorMessage\":\"ParsingError\"}", handler.Handle("not json"));
            // The identityID "00" would give IdentityNotFound. Getting InvalidParameter instead
            // shows that the missing hash and hashAlgorithm are rejected before any identity
            // lookup.
            Assert.Equal("{\"errorMessage\":\"InvalidParameter\"}", handler.Handle("{\"lcs-application-name\":\"boxsmartcard\",\"command\":\"signHash\",\"identityID\":\"00\"}"));

            // Metric files may appear only after Handle returns. The test therefore polls every
            // 100 ms for up to 10 seconds until five more exist.
            var deadline = DateTime.Now.AddSeconds(10);
            while ((!Directory.Exists(metrics) || Directory.GetFiles(metrics, "*.json").Length < before + 5) && DateTime.Now < deadline)
            {
                System.Threading.Thread.Sleep(100);
            }
            // The check uses ">=", so extra files written meanwhile don't fail it. Five is one per
            // bad message above.
            Assert.True(Directory.GetFiles(metrics, "*.json").Length >= before + 5);
        }

        [Fact]
        public void PageRequestsReachTheAppsCommandsThroughTheLocalComServer()
        {
            var container = NorvaViaApp.Build();
            // Every service type listed by IServices is resolved from the same container and
            // started before the server. The finally block stops them after the server.
            var services = container.GetInstance<IServices>().GetServices().Select(type => (IService)container.GetInstance(type)).ToList();
            services.ForEach(service => service.Start());
            // The web server is assembled from the per-machine environment, settings manager and
            // request handler factory, and listens on WebServer.DefaultPort.
            var server = new Milaren.LocalComCore.WebServer(new Milaren.LocalComServer.Environment.PerMachine.LocalComServerEnvironmentPerMachine(),
                new Milaren.LocalComServiceIntegration.ApplicationSettingsManager(true), new Milaren.LocalComCore.MilarenRequestHandlerFactoryPerMachine());
            server.StartServer();
            string Request(string application, string body)
            {
                // Unlike the direct Handle calls, the body carries no lcs-application-name. The
                // application goes in the query string of the application_request path.
                var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{Milaren.LocalComCore.WebServer.DefaultPort}/application_request?application={application}") { Content = new StringContent(body) };
                // Each request carries an Origin header, as a page in a browser would send.
                request.Headers.Add("Origin", "https://app.example.com");
                // The call blocks on Result twice: once for the response and once for its body
                // text.
                return new HttpClient().SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            }

            try
            {
                // Over HTTP the default_application_name comes back as one object keyed by
                // extension, not as the array of one-property objects seen in the direct reply.
                Assert.Equal("{\"response_type\":\"get_default_application\",\"default_application_name\":{\"pdf\":\"Document Viewer\"}}", Request("norvavia", "{\"request_type\":\"get_default_application\",\"extension\":\"pdf\"}"));
                Assert.Equal("{\"errorMessage\":\"UnknownCommand\"}", Request("boxsmartcard", "{\"command\":\"fly\"}"));
            }
            finally
            {
                // Stopping in finally runs even when an assertion fails, which frees the default
                // port and the started services for later tests.
                server.StopServer();
                services.ForEach(service => service.Stop());
            }
        }

        /// <summary>
        /// Runs openssl from PATH without a shell and waits for it to exit. Standard error is read
        /// to the end before WaitForExit, so a child writing a lot to stderr can't block on a full
        /// pipe while the test waits.
        /// </summary>
        private static void Openssl(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }
    }
}
