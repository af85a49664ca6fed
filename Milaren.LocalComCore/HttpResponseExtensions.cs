/*
 * Serializes any value to compact snake_case JSON, writes it as UTF-8 to the response body with
 * no-cache headers, and sends the response.
 */
using System.Text;
using HttpServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Milaren.LocalComCore
{
    public static class HttpResponseExtensions
    {
        public static void SendJson(this IHttpResponse response, object value)
        {
             // Snake case turns a property such as ResponseType into "response_type" and
             // ExpectedSessionId into "expected_session_id".
             var contractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            };

            var jsonSerializerSetting = new JsonSerializerSettings
            {
                ContractResolver = contractResolver,
                Formatting = Formatting.None
            };

            var json = JsonConvert.SerializeObject(value, jsonSerializerSetting);
            var bytes = Encoding.UTF8.GetBytes(json);

            // Headers are added before the body is written and Send is called, since they must be
            // in place when the response goes out.
            AddNoCacheControlHeaders(response);
            response.Body.Write(bytes, 0, bytes.Length);
            response.Send();
        }

        private static void AddNoCacheControlHeaders(IHttpResponse response)
        {
            response.AddHeader("Cache-Control", "no-store, must-revalidate");
            response.AddHeader("Pragma", "no-cache");
            // An Expires value of 0 is an invalid date, which HTTP treats as already expired.
            response.AddHeader("Expires", "0");
        }
    }
}
