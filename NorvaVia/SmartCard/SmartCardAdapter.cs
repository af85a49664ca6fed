/*
 * Implements ISmartCardAdapter by delegating to the static SmartCardCore and reshaping its native
 * structs into the public Identity and Algorithm types. Failures from SmartCardCore, such as
 * NativeResultException, are not caught here and reach the caller.
 */
using System.Collections.Generic;

namespace Solnoto.SmartCard
{
    public class SmartCardAdapter : ISmartCardAdapter
    {
        public Dictionary<string, Identity> ListIdentities()
        {
            var identitiesDict = new Dictionary<string, Identity>();
            
            // Dictionary.Add throws ArgumentException if the native list repeats a key, so
            // duplicate identity keys abort the whole listing instead of overwriting.
            foreach (var nativeIdentity in SmartCardCore.ListIdentities())
            {
                identitiesDict.Add(nativeIdentity.Key, new Identity
                {
                    certificate = nativeIdentity.Value
                });
            }

            return identitiesDict;
        }

        public string SignHash(string identityID, string hash, string hashAlgorithm)
        {
            // Passed straight through; the returned string is whatever the native SignHash
            // produced.
            return SmartCardCore.SignHash(identityID, hash, hashAlgorithm);
        }

        public Algorithm[] SupportedAlgorithms()
        {
            var nativeAlgorithms = SmartCardCore.SupportedAlgorithms();

            // The result has the same length and order as the native array, e.g. three native
            // entries yield algorithms[0..2].
            var algorithms = new Algorithm[nativeAlgorithms.Length];

            for (int i = 0; i < nativeAlgorithms.Length; i++)
            {
                algorithms[i] = new Algorithm
                {
                    hashAlgorithm = nativeAlgorithms[i].HashAlgorithm,
                    encryptionAlgorithm = nativeAlgorithms[i].EncryptionAlgorithm,
                    OID = nativeAlgorithms[i].OID
                };
            }

            return algorithms;
        }
    }
}
