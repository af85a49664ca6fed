/*
 * Answers a request that lists file extensions with the application registered for each one, as
 * JSON. Execute splits the comma-separated "extension" value and adds a leading dot where one is
 * absent. It then asks milarenAppName for each extension and logs how long the lookup and the JSON
 * building took. BuildJson writes the reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solnoto.Commands
{
    class GetDefaultApplicationCommand : IMilarenCommand
    {
        private MilarenAppName milarenAppName;
        public GetDefaultApplicationCommand(MilarenAppName milarenAppName)
        {
            this.milarenAppName = milarenAppName;
        }

        public string Execute(JObject rawJsonCommandRequest)
        {
            // If the request has no "extension" property, the indexer returns null and ToString
            // throws. The message handler's general catch then returns an empty response.
            string extensionList = rawJsonCommandRequest["extension"].ToString();
            Logging.Debug("Executing get_default_application request for extensions: " + extensionList);

            // Items are not trimmed. For example, "docx,.pdf" gives "docx" and ".pdf", which are
            // looked up as ".docx" and ".pdf".
            string[] extensions = extensionList.Split(',');

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            List<Tuple<string, string>> extensionAppPairs = new List<Tuple<string, string>>();
            foreach (var e in extensions)
            {
                string extension = e;
                if (!e.StartsWith("."))
                {
                    extension = "." + e;
                }
                if (!milarenAppName.AppForExtension(extension, out string applicationName))
                {
                    // An extension with no registered application stays in the reply with an empty
                    // name rather than being dropped.
                    applicationName = string.Empty;
                }
                // The key is the extension as sent, not the dot-prefixed form, so the keys in the
                // reply match the request.
                extensionAppPairs.Add(new Tuple<string, string>(e, applicationName));
            }

            stopWatch.Stop();
            Logging.Log("Elapsed time for get_default_application: " + stopWatch.Elapsed.TotalMilliseconds.ToString());

            stopWatch.Restart();
            var response = BuildJson(extensionAppPairs);
            stopWatch.Stop();
            Logging.Log("Elapsed time for json conversion: " + stopWatch.Elapsed.TotalMilliseconds.ToString());

            Logging.Log("Sending response: " + response);

            return response;
        }

        private static string BuildJson(List<Tuple<string, string>> extensionAppPairs)
        {
            using (StringWriter sw = new StringWriter())
            using (var writer = new JsonTextWriter(sw))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("response_type");
                writer.WriteValue("get_default_application");
                writer.WritePropertyName("default_application_name");
                // One pair gives "default_application_name":{"docx":"App"}. Two or more give an
                // array of single-key objects. Split always returns at least one item, so Execute
                // never passes an empty list.
                bool arraySyntax = extensionAppPairs.Count > 1;
                if (arraySyntax) {
                    writer.WriteStartArray();
                }
                foreach (var pair in extensionAppPairs)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName(pair.Item1);
                    writer.WriteValue(pair.Item2);
                    writer.WriteEndObject();
                }
                if (arraySyntax) {
                    writer.WriteEndArray();
                }
                writer.WriteEndObject();

                return sw.ToString();
            }
        }
    }
}
