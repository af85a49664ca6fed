/*
 * Flattens JSON text into a JObject whose values are all strings, each keyed by the last property
 * name read at any depth. Scalars become their ToString text, so true becomes "True". An array's
 * scalar items are joined with commas. Names inside nested objects land at the same flat level,
 * and a repeated name replaces the earlier value. For example, {"ids":[1,2],"n":"x"} gives ids
 * "1,2" and n "x".
 */
namespace Milaren.Utilities.Serialization
{
    using System.IO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class FastJsonConverter
    {
        public static JObject Deserialize(string rawJson)
        {
            JObject jsonObject = new JObject();
            using (JsonTextReader reader = new JsonTextReader(new StringReader(rawJson)))
            {
                string key = string.Empty;
                // This is a flag that let's us know that we are building a string that makes up a json array
                bool buildArrayFlag = false;
                string nestedArrayString = string.Empty;
                while (reader.Read())
                {
                    // Tokens without a value, such as object starts and ends or a JSON null, are
                    // skipped, so a null property leaves its key unset.
                    if (reader.Value != null)
                    {
                        if (reader.TokenType == JsonToken.PropertyName)
                        {
                            key = reader.Value.ToString();
                        }
                        else if (buildArrayFlag)
                        {
                            nestedArrayString += reader.Value + ",";
                        }
                        else
                        {
                            jsonObject[key] = reader.Value.ToString();
                        }
                    }
                    else if (reader.TokenType == JsonToken.StartArray || reader.TokenType == JsonToken.EndArray)
                    {
                        // The flag is toggled rather than counted, so it follows only one level of
                        // array.
                        buildArrayFlag = !buildArrayFlag;
                        // This happens when the array has been fully read
                        if (reader.TokenType == JsonToken.EndArray)
                        {
                            // The trailing comma is removed, so "1,2," becomes "1,2", and an empty
                            // array stores an empty string.
                            string nestedArray = nestedArrayString.Length > 0 ? nestedArrayString.Substring(0, nestedArrayString.Length - 1) : string.Empty;
                            jsonObject[key] = nestedArray;
                            nestedArrayString = string.Empty;
                        }
                    }
                }
                return jsonObject;
            }
        }
    }
}
