/*
 * Holds a device identity that round-trips through JSON: FromJsonString parses text into an
 * instance and SerializeToJson writes one back. Equals and the == and != operators compare only
 * ComputerSystemProductUUID, ignoring case, and GetHashCode hashes that field the same way. Any
 * parse failure surfaces as DeviceDataParsingException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Milaren.Desktop.DeviceId
{
    [DataContract]
    public class DeviceData
    {
        /// <summary>
        /// Deserialization does not run field initializers, so JSON without Version yields 0, not
        /// 1; Version plays no part in equality.
        /// </summary>
        [DataMember]
        public int Version = 1;

        [DataMember]
        public string ComputerSystemProductUUID;

        public static DeviceData FromJsonString(string jsonData)
        {
            // Null, empty or whitespace-only input is rejected before the serializer sees it.
            if (string.IsNullOrWhiteSpace(jsonData))
                throw new DeviceDataParsingException("Failed to parse DeviceData Json: <empty>");

            try
            {
                var settings = new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(DeviceData), settings);
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonData)))
                {
                    return ser.ReadObject(stream) as DeviceData;
                }
            }
            catch (Exception)
            {
                // Any serializer error is replaced by this exception, with the raw input appended;
                // the inner exception is not kept.
                throw new DeviceDataParsingException("Failed to parse DeviceData Json: " + jsonData);
            }
        }

        #region Equality

        public static bool operator ==(DeviceData first, DeviceData second)
        {
            // Casting to object compares references and keeps this operator from calling itself;
            // two nulls are equal, null versus non-null is not.
            if ((object)first == null)
                return (object)second == null;
            else
                return first.Equals(second);
        }

        public static bool operator !=(DeviceData first, DeviceData second)
        {
            return !(first == second);
        }

        #endregion
        #region JSON Serialization/Deserialization

        public string SerializeToJson()
        {
            using (var stream = new MemoryStream())
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(DeviceData));
                ser.WriteObject(stream, this);

                // WriteObject leaves the position at the end, where ReadToEnd would return an
                // empty string.
                stream.Position = 0;
                using (StreamReader sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        #endregion
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            DeviceData other = obj as DeviceData;
            if (other == null)
                return false;

            // Ordinal, case-insensitive match, so "abc-DEF" equals "ABC-def"; two null UUIDs are
            // also equal.
            return string.Equals(ComputerSystemProductUUID, other.ComputerSystemProductUUID, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            var hashCode = -1641113734;
            // Uses the same case-insensitive comparer as Equals, so values differing only in case
            // hash alike; null hashes as the empty string.
            hashCode = hashCode * -1521134295 + StringComparer.OrdinalIgnoreCase.GetHashCode(ComputerSystemProductUUID ?? string.Empty);
            return hashCode;
        }
    }
}
