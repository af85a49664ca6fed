using System;
using System.Security.Cryptography;
using System.Text;

namespace Milaren.Utilities
{
    public class Cryptographer
    {
        public static string Encrypt(string input)
        {
            byte[] inputBytes = Encoding.Unicode.GetBytes(input);
            byte[] entropy = null; // a null value for this parameter results in the use of a default value for entropy
            byte[] encryptedBytes = ProtectedData.Protect(inputBytes, entropy, DataProtectionScope.CurrentUser);

            return Convert.ToBase64String(encryptedBytes);
        }

        public static string Decrypt(string input)
        {
            byte[] encryptedBytes = Convert.FromBase64String(input);
            byte[] entropy = null; // a null value for this parameter results in the use of a default value for entropy
            byte[] decryptedBytes = ProtectedData.Unprotect(encryptedBytes, entropy, DataProtectionScope.CurrentUser);

            return Encoding.Unicode.GetString(decryptedBytes);
        }
    }
}
