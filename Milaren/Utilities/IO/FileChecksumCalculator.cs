namespace Milaren.Utilities.IO
{
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    public class FileChecksumCalculator
    {
        /* This function accepts a file path and returns a string of the files
         * sha1 hash.
         */
        public static string ComputeSHA1(string path)
        {
            StringBuilder builder = new StringBuilder();
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                {
                    // Do the checksum
                    byte[] sha1Hash = sha1.ComputeHash(stream);

                    for (int i = 0; i < sha1Hash.Length; i++)
                    {
                        builder.Append(sha1Hash[i].ToString("x2"));
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Performs sha1 checksum and returns it as a string
        /// </summary>
        /// <param name="path">The path of the file</param>
        /// <returns>SHA1 hash of the file</returns>
        public virtual string ComputeFileSha1(string path)
        {
            return ComputeSHA1(path);
        }
    }
}
