using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Milaren.Utilities.Util
{
    public static class SecurityUtils
    {
        public static readonly string[] SensitiveJsonKeys = { "auth_token", "auth_code", "refresh_token", "access_token", "eauth_code" };
        private const char ObfuscateCharacter = '*';

        /// <summary>
        /// Takes a JObject and returns a copy with all sensitive data replaced with ascericks
        /// </summary>
        /// <param name="jsonObject">Object to obfuscate</param>
        /// <returns>Obfuscated copy of the object</returns>
        public static string Obfuscate(JObject jsonObject)
        {
            JObject copy = (JObject)jsonObject.DeepClone();
            foreach (string key in SecurityUtils.SensitiveJsonKeys)
            {
                if (!string.IsNullOrEmpty(copy.Value<string>(key)))
                {
                    copy[key] = SecurityUtils.ObfuscateString(copy.Value<string>(key));
                }
            }
            return copy.ToString();
        }

        public static string Obfuscate(string jsonString)
        {
            try
            {
                JObject jsonObject = JObject.Parse(jsonString);
                if (jsonObject != null)
                {
                    return Obfuscate(jsonObject);
                }
            }
            catch (JsonReaderException)
            {
                // empty or not a valid JSON
            }

            // return the original if we could not obfuscate it
            return jsonString;
        }

        private static string ObfuscateString(string str, int visibleCharacters = 4)
        {
            int length = str.Length;

            if (str.Length <= visibleCharacters)
            {
                return str;
            }

            string result = new string(SecurityUtils.ObfuscateCharacter, length - visibleCharacters);
            return result + str.Substring(length - visibleCharacters, visibleCharacters);
        }
    }
}
