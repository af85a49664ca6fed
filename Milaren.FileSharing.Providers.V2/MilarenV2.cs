/*
 * The REST client of the cloud API v2. One client serves every opened file: each call takes the
 * file's session, whose access token goes with the request. A failed request becomes a
 * MilarenException with the API's error body; a download lets the WebException through. With
 * token refresh enabled, a request answered 401 renews the session's token once and is sent again.
 */
using NorvaVia.Abstractions;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Milaren.FileSharing.Providers.V2
{
    public class MilarenV2 : IMilarenV2
    {
        /// <summary>
        /// Chunk size that Copy reads and writes in, so progress is reported once per chunk of this
        /// many bytes.
        /// </summary>
        private const int BufferSize = 81920;

        /// <summary>
        /// Holds the most recently constructed client: each constructor call overwrites it, and
        /// GetInstance returns null until one has been built.
        /// </summary>
        private static MilarenV2 instance;

        private readonly V2ClientInfo clientInfo;
        private readonly MilarenJsonDeserializer deserializer;
        private readonly IRestClientFactory restClientFactory;
        private readonly INorvaViaEnvironment environment;
        /// <summary>
        /// When true, Send renews the session's token after a 401 and retries the request once.
        /// </summary>
        private readonly bool tokenRefreshEnabled;

        public MilarenV2(V2ClientInfo clientInfo, MilarenJsonDeserializer deserializer, IRestClientFactory restClientFactory, INorvaViaEnvironment environment, bool tokenRefreshEnabled)
        {
            this.clientInfo = clientInfo;
            this.deserializer = deserializer;
            this.restClientFactory = restClientFactory;
            this.environment = environment;
            this.tokenRefreshEnabled = tokenRefreshEnabled;
            instance = this;
        }

        /// <summary>
        /// The client that the file sessions were last opened with.
        /// </summary>
        public static MilarenV2 GetInstance()
        {
            return instance;
        }

        public IMilarenResponse<IOAuthSession> AuthorizeClient(string authorizationCode)
        {
            return Token("grant_type=authorization_code&code=" + Uri.EscapeDataString(authorizationCode));
        }

        public IMilarenResponse<IOAuthSession> RefreshAccessToken(FileSession fileSession)
        {
            // A session with no token or no refresh token sends refresh_token with an empty value
            // rather than failing here.
            return Token("grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(fileSession.Token?.RefreshToken ?? string.Empty));
        }

        public IMilarenResponse<MilarenFile> GetFileInformation(FileSession fileSession)
        {
            // Send returns the raw JSON body, and failures arrive as MilarenException, so the
            // wrapper built here only ever carries a success.
            return Response(deserializer.Deserialize<MilarenFile>(Send(fileSession, "GET", clientInfo.ContentBaseUrl + "/files/" + fileSession.FileID, null, null, null)));
        }

        public IMilarenResponse<MilarenUser> GetUser(FileSession fileSession)
        {
            return Response(deserializer.Deserialize<MilarenUser>(Send(fileSession, "GET", clientInfo.ContentBaseUrl + "/users/me", null, null, null)));
        }

        public IMilarenResponse<bool> PreFlightNewFile(FileSession fileSession, string fileName, string parentId, long size, out MilarenPreflight preflightResult)
        {
            var body = JsonConvert.SerializeObject(new { name = fileName, parent = new { id = parentId }, size = size });
            // The preflight answer comes back through the out parameter, while the returned
            // response is always a success wrapping true; a rejected preflight surfaces as a
            // MilarenException thrown by Send.
            preflightResult = deserializer.Deserialize<MilarenPreflight>(Send(fileSession, "OPTIONS", clientInfo.ContentBaseUrl + "/files/content", Encoding.UTF8.GetBytes(body), "application/json", null));
            return Response(true);
        }

        public IMilarenResponse<bool> PreFlightNewVersion(FileSession fileSession, long size, out MilarenPreflight preflightResult)
        {
            var body = JsonConvert.SerializeObject(new { size = size });
            preflightResult = deserializer.Deserialize<MilarenPreflight>(Send(fileSession, "OPTIONS", clientInfo.ContentBaseUrl + "/files/" + fileSession.FileID + "/content", Encoding.UTF8.GetBytes(body), "application/json", null));
            return Response(true);
        }

        public Task<IMilarenResponse<MilarenFile>> UploadFile(FileSession fileSession, string path, string fileName, MilarenFolder destination, CancellationToken cancellationToken, IMilarenProgress<int> progress, MilarenPreflight preflightCheck, string sha1)
        {
            var attributes = JsonConvert.SerializeObject(new { name = fileName, parent = new { id = destination.Id } });
            // The cancellation token can only stop the task before it starts, because Upload
            // itself does not observe it.
            return Task.Run(() => Upload(fileSession, clientInfo.UploadBaseUrl + "/files/content", path, fileName, attributes, progress, sha1), cancellationToken);
        }

        public Task<IMilarenResponse<MilarenFile>> UploadNewVersion(FileSession fileSession, string path, string fileName, CancellationToken cancellationToken, IMilarenProgress<int> progress, MilarenPreflight preflightCheck, string sha1)
        {
            // With no new name the attributes part is an empty JSON object, and the multipart file
            // name always comes from the local path, so C:\temp\report.docx gives report.docx.
            var attributes = string.IsNullOrEmpty(fileName) ? "{}" : JsonConvert.SerializeObject(new { name = fileName });
            return Task.Run(() => Upload(fileSession, clientInfo.UploadBaseUrl + "/files/" + fileSession.FileID + "/content", path, Path.GetFileName(path), attributes, progress, sha1), cancellationToken);
        }

        /// <summary>
        /// Writes the file's version (the current one when versionId is empty) to fileName.
        /// </summary>
        public Task DownloadFile(FileSession fileSession, string fileName, CancellationToken cancellationToken, IMilarenProgress<int> progress, string versionId)
        {
            return Task.Run(() =>
            {
                var url = clientInfo.ContentBaseUrl + "/files/" + fileSession.FileID + "/content";
                if (!string.IsNullOrEmpty(versionId))
                {
                    url += "?version=" + Uri.EscapeDataString(versionId);
                }

                // Uses CreateRequest rather than Send, so a failed download throws the
                // WebException as it is, with no MilarenException and no token refresh on a 401.
                var request = CreateRequest(fileSession, "GET", url);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var input = response.GetResponseStream())
                using (var output = File.Create(fileName))
                {
                    // ContentLength is -1 when the server sends no length, and in that case Copy
                    // reports no progress.
                    Copy(input, output, response.ContentLength, progress, cancellationToken);
                }
            }, cancellationToken);
        }

        private IMilarenResponse<MilarenFile> Upload(FileSession fileSession, string url, string path, string fileName, string attributes, IMilarenProgress<int> progress, string sha1)
        {
            // Four dashes plus the 32 hex digits of a new GUID, so every upload gets its own
            // boundary.
            var boundary = "----" + Guid.NewGuid().ToString("N");
            // The whole multipart body, file included, is built in memory so that Send can set
            // ContentLength and report progress over a known size.
            using (var body = new MemoryStream())
            {
                // Two parts: "attributes" carrying the JSON, then "file" with the raw bytes; each
                // part opens with -- and the boundary, and its headers end with a blank line.
                var head = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"attributes\"\r\n\r\n{1}\r\n--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, attributes, fileName);
                var headBytes = Encoding.UTF8.GetBytes(head);
                body.Write(headBytes, 0, headBytes.Length);
                using (var file = File.OpenRead(path))
                {
                    file.CopyTo(body);
                }

                // The closing delimiter has -- after the boundary, which marks the last part.
                var tailBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                body.Write(tailBytes, 0, tailBytes.Length);

                var content = Send(fileSession, "POST", url, body.ToArray(), "multipart/form-data; boundary=" + boundary, progress, sha1);
                // The API answers with an entries array, and only its first element is returned.
                return Response(deserializer.Deserialize<UploadedFiles>(content).Entries[0]);
            }
        }

        private IMilarenResponse<IOAuthSession> Token(string grant)
        {
            var body = grant + "&client_id=" + Uri.EscapeDataString(clientInfo.ClientId) + "&client_secret=" + Uri.EscapeDataString(clientInfo.ClientSecret);
            // Passes no session, so the request carries no bearer or shared-link header, and a 401
            // here is never retried, which keeps a failing refresh from looping.
            var content = Send(null, "POST", clientInfo.AuthenticationBaseUrl + "/oauth2/token", Encoding.UTF8.GetBytes(body), "application/x-www-form-urlencoded", null);
            // Deserialized as the concrete OAuthSession and returned through the interface type.
            return Response<IOAuthSession>(deserializer.Deserialize<OAuthSession>(content));
        }

        private HttpWebRequest CreateRequest(FileSession fileSession, string method, string url)
        {
            var request = restClientFactory.Create(method, url, clientInfo);
            // Sessions without a token, like the token endpoint's null session, send no
            // Authorization header.
            if (fileSession != null && fileSession.Token != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + fileSession.Token.AccessToken;
            }

            if (fileSession != null && !string.IsNullOrEmpty(fileSession.SharedLink))
            {
                // A link L with access code P gives shared_link=L&shared_link_password=P, both
                // URL-escaped; without a code only shared_link is sent.
                request.Headers["MilarenApi"] = "shared_link=" + Uri.EscapeDataString(fileSession.SharedLink) + (string.IsNullOrEmpty(fileSession.SharedAccessCode) ? string.Empty : "&shared_link_password=" + Uri.EscapeDataString(fileSession.SharedAccessCode));
            }

            return request;
        }

        private string Send(FileSession fileSession, string method, string url, byte[] body, string contentType, IMilarenProgress<int> progress, string sha1 = null, bool retry = true)
        {
            var request = CreateRequest(fileSession, method, url);
            if (sha1 != null)
            {
                request.Headers["Content-MD5"] = sha1;
            }

            try
            {
                if (body != null)
                {
                    request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        // The body goes through Copy so the caller's progress sees upload
                        // percentages, and this write cannot be cancelled.
                        Copy(new MemoryStream(body), stream, body.Length, progress, CancellationToken.None);
                    }
                }

                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException webException) when (webException.Response is HttpWebResponse errorResponse)
            {
                string error;
                // The error body is read before any retry, so the first 401's body is still there
                // for the exception if the refresh fails.
                using (var reader = new StreamReader(errorResponse.GetResponseStream()))
                {
                    error = reader.ReadToEnd();
                }

                // Refresh happens at most once per call, because the retried Send passes retry as
                // false and a second 401 falls through to the throw below.
                if (errorResponse.StatusCode == HttpStatusCode.Unauthorized && retry && tokenRefreshEnabled && fileSession?.Token?.RefreshToken != null)
                {
                    try
                    {
                        fileSession.RefreshToken();
                    }
                    catch (MilarenException)
                    {
                        // A failed refresh reports the original 401 body and status, not the
                        // refresh error.
                        throw new MilarenException(error, errorResponse.StatusCode);
                    }

                    // Resends the same method, URL and body, and CreateRequest picks up the
                    // session's new token.
                    return Send(fileSession, method, url, body, contentType, progress, sha1, false);
                }

                throw new MilarenException(error, errorResponse.StatusCode);
            }
        }

        private static void Copy(Stream input, Stream output, long length, IMilarenProgress<int> progress, CancellationToken cancellationToken)
        {
            var buffer = new byte[BufferSize];
            long done = 0;
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Cancellation is checked after each read and before its write, so a cancel stops
                // the copy between chunks with OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();
                output.Write(buffer, 0, read);
                done += read;
                if (progress != null && length > 0)
                {
                    // Percentage of bytes done, computed in long so large files don't overflow:
                    // for 200000 bytes, the first 81920-byte chunk gives 81920*100/200000 = 40.
                    progress.Report((int)(done * 100 / length));
                }
            }
        }

        private static IMilarenResponse<T> Response<T>(T responseObject)
        {
            // Every response built here is a success with status OK, so failures never produce a
            // response object.
            return new MilarenResponse<T>() { Success = true, StatusCode = HttpStatusCode.OK, ResponseObject = responseObject };
        }

        /// <summary>
        /// Shape of the upload response body, used only to take its first entry.
        /// </summary>
        private class UploadedFiles
        {
            [JsonProperty(PropertyName = "entries")]
            public MilarenFile[] Entries { get; set; }
        }
    }

    public class MilarenResponse<T> : IMilarenResponse<T>
    {
        public bool Success { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public T ResponseObject { get; set; }
    }

    public class OAuthSession : IOAuthSession
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }
    }
}
