/*
 * Reads the API's JSON bodies into the models, with the null handling the client asks for.
 */
using Newtonsoft.Json;

namespace Milaren.FileSharing.Providers.V2
{
    public class MilarenJsonDeserializer
    {
        private readonly JsonSerializerSettings settings;

        public MilarenJsonDeserializer(NullValueHandling nullValueHandling)
        {
            settings = new JsonSerializerSettings() { NullValueHandling = nullValueHandling };
        }

        public T Deserialize<T>(string content)
        {
            return JsonConvert.DeserializeObject<T>(content, settings);
        }
    }
}
