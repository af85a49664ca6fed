/*
 * Runs the local web server in-process and checks its HTTP answers: status, posture checks over a
 * named pipe, commands forwarded to an application pipe, CORS preflight, error codes, and where
 * the service logs. ServerFixture starts the server once per test class and opens the
 * posture_check_pipe handler by calling PostureCheck.Program's non-public static InitializePipe
 * through reflection. Send adds an Origin header unless origin is null, and a body only when one
 * is given.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Milaren.Ipc.Pipes;
using Milaren.LocalComCore;
using Milaren.LocalComServer.Environment.PerMachine;
using Milaren.LocalComServiceIntegration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LocalComServer.Tests
{
    /// <summary>
    /// The server as LocalComService joins it, with PostureCheck's own pipe handling and the native
    /// stand-in (LD_LIBRARY_PATH=stubs/native/bin) behind posture_check_pipe.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            Server = new WebServer(new LocalComServerEnvironmentPerMachine(), new ApplicationSettingsManager(true), new MilarenRequestHandlerFactoryPerMachine());
            Server.StartServer();
            Assembly.Load("PostureCheck").GetType("PostureCheck.Program")
                .GetMethod("InitializePipe", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { "posture_check_pipe" });
        }

        public WebServer Server { get; }

        public void Dispose() => Server.StopServer();
    }

    public class LocalComServerTests : IClassFixture<ServerFixture>
    {
        private const string Policy = "{\"policy_id\":\"p1\",\"conditions\":[{\"id\":\"c1\",\"type\":\"file_exists\",\"path\":\"/\"},{\"id\":\"c2\",\"type\":\"file_exists\",\"path\":\"/no/such/file\"}]}";
        /// <summary>
        /// One static client serves all tests, pointed at the server's default port on loopback.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{WebServer.DefaultPort}") };

        private static async Task<(HttpStatusCode, string)> Send(HttpMethod method, string path, string body = null, string origin = "https://app.example.com")
        {
            var request = new HttpRequestMessage(method, path);
            if (origin != null) request.Headers.Add("Origin", origin);
            if (body != null) request.Content = new StringContent(body);
            var response = await Client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Status_TellsServerAndApplicationState()
        {
            var (status, body) = await Send(HttpMethod.Get, "/status");
            Assert.Equal("running", (string)JObject.Parse(body)["status"]);
            (status, body) = await Send(HttpMethod.Get, "/status?application=PostureCheck");
            Assert.True((bool)JObject.Parse(body)["running"]);
            (status, body) = await Send(HttpMethod.Get, "/status?application=boxsmartcard");
            Assert.False((bool)JObject.Parse(body)["running"]);
        }

        [Fact]
        public async Task IdentityParameters_AnswersWithPostureCheckResult()
        {
            var (status, body) = await Send(HttpMethod.Post, "/identity_parameters", Policy);
            Assert.Equal(HttpStatusCode.OK, status);
            var result = JObject.Parse(body);
            Assert.False((bool)result["compliant"]);
            // The policy's two file_exists checks split: "/" exists and passes, while
            // /no/such/file fails. The whole result is therefore not compliant.
            Assert.Equal(new[] { true, false }, result["results"].Select(r => (bool)r["passed"]));
        }

        [Fact]
        public async Task ApplicationRequest_MalformedPolicy_AnswersWithCheckerError()
        {
            // The body is cut off after "[", which makes it invalid JSON, and the checker's error
            // text comes back in the answer.
            var (status, body) = await Send(HttpMethod.Post, "/application_request?application=PostureCheck", "{\"conditions\":[");
            Assert.Equal("malformed policy", (string)JObject.Parse(body)["error"]);
        }

        [Fact]
        public async Task ApplicationCommand_AnswersOnConnectAndForwardsConsentAndOrigin()
        {
            var received = new TaskCompletionSource<string>();
            // The test itself listens on the pipe named norvavia plus this process's session id.
            // TrySetResult keeps only the first message received.
            var pipe = new PipeServer("norvavia" + Process.GetCurrentProcess().SessionId);
            pipe.DataReceived += (s, e) => received.TrySetResult(Encoding.UTF8.GetString(e.Data));
            pipe.Start();
            var (status, body) = await Send(HttpMethod.Post, "/application_command?application=norvavia", "{\"command\":\"launch_application\"}");
            Assert.Equal(HttpStatusCode.OK, status);
            var message = JObject.Parse(await received.Task);
            // The forwarded JSON is expected to gain require_consent, the request's Origin and the
            // application name.
            Assert.True((bool)message["require_consent"]);
            Assert.Equal("https://app.example.com", (string)message["origin"]);
            Assert.Equal("norvavia", (string)message["lcs-application-name"]);
            pipe.Stop();
        }

        [Fact]
        public void Service_WritesItsLogInItsEnvironmentsLogsFolder()
        {
            // Points ProgramW6432 at a fresh temp folder before the service is built. The logs
            // folder is then looked up from a new environment object and must hold a file
            // containing the logged line.
            System.Environment.SetEnvironmentVariable("ProgramW6432", Path.Combine(Path.GetTempPath(), "LocalComServer.Tests", Guid.NewGuid().ToString("N")));

            new MilarenLocalComWindowsService.LocalComService();
            Solnoto.Logging.Log("Logged by the started service");

            Assert.Contains(Directory.GetFiles(new LocalComServerEnvironmentPerMachine().GetFolderPath(Milaren.LocalComServer.Abstractions.LocalComServerFolder.Logs)),
                log => File.ReadAllText(log).Contains("Logged by the started service"));
        }

        [Fact]
        public async Task Preflight_AllowsRequestedMethodAndPrivateNetwork()
        {
            var request = new HttpRequestMessage(HttpMethod.Options, "/application_request?application=norvavia");
            request.Headers.Add("Access-Control-Request-Method", "POST");
            // A preflight asking for private network access must get
            // Access-Control-Allow-Private-Network: true. A preflight asking for DELETE on /status
            // is answered 400.
            request.Headers.Add("Access-Control-Request-Private-Network", "true");
            var response = await Client.SendAsync(request);
            Assert.Equal("true", response.Headers.GetValues("Access-Control-Allow-Private-Network").Single());
            request = new HttpRequestMessage(HttpMethod.Options, "/status");
            request.Headers.Add("Access-Control-Request-Method", "DELETE");
            Assert.Equal(HttpStatusCode.BadRequest, (await Client.SendAsync(request)).StatusCode);
        }

        /// <summary>
        /// An unknown path gives 400. An http origin or no Origin is refused with 403, even for a
        /// known application. An unknown application gives 400, and norvavia gives 404. Every error
        /// body is JSON whose status repeats the HTTP code.
        /// </summary>
        [Theory]
        [InlineData("/unknown", "https://app.example.com", HttpStatusCode.BadRequest)]
        [InlineData("/application_request?application=PostureCheck", "http://app.example.com", HttpStatusCode.Forbidden)]
        [InlineData("/application_request?application=PostureCheck", null, HttpStatusCode.Forbidden)]
        [InlineData("/application_request?application=nothing", "https://app.example.com", HttpStatusCode.BadRequest)]
        [InlineData("/application_request?application=norvavia", "https://app.example.com", HttpStatusCode.NotFound)]
        public async Task RequestErrors_AnswerWithStatusAndJson(string path, string origin, HttpStatusCode expected)
        {
            var (status, body) = await Send(HttpMethod.Post, path, "{}", origin);
            Assert.Equal(expected, status);
            Assert.Equal((int)expected, (int)JObject.Parse(body)["status"]);
        }
    }
}
