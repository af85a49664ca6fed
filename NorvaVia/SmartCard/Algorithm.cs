/*
 * Plain data holder pairing a hash algorithm name, an encryption algorithm name and an OID string.
 */
namespace Solnoto.SmartCard
{
    public class Algorithm
    {
        public string hashAlgorithm
        {
            get;
            set;
        }

        public string encryptionAlgorithm
        {
            get;
            set;
        }

        public string OID
        {
            get;
            set;
        }
    }
}
