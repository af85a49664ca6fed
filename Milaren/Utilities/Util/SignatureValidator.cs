using Solnoto;
using Milaren.Utilities.Certificates;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Milaren.Utilities.Util
{
    public class SignatureValidator
    {
        private const string SIGNATURE_TEST_FILE_NAME = "SignatureValidationTest.dll";
        public string SignatureTestFilePath { get; private set; }

        public SignatureValidator()
        {
            this.SignatureTestFilePath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SIGNATURE_TEST_FILE_NAME));
        }

        /// <summary>
        /// Checks the signature of the test file on Azure. This will test if we can correctly download and validate files from Microsft Azure enviroment. 
        /// </summary>
        /// <returns>True if the signature of the file is valid, false if not.</returns>
        public virtual bool CheckAzureTestFileSignature()
        {
            Logging.Debug("Checking signature of Azure test file");
            return CertificateUtils.CheckSignature(this.SignatureTestFilePath);
        }

        /// <summary>
        /// Validates the signatures of all the binary files in the directory of the calling process.
        /// </summary>
        /// <returns>True if all binary files contain a valid signature and all essential files were found, false if not.</returns>
        public bool ValidateSignatures()
        {
            var allFilePaths = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.*", SearchOption.AllDirectories).Where(path => !String.Equals(path, this.SignatureTestFilePath, StringComparison.OrdinalIgnoreCase));
            bool isValid = true;

            // Essential files that we want to be signed, matched by file name.
            var mustBeSignedEssentialFiles = new Dictionary<string, bool> {
                { "Milaren.LocalComServer.Environment.dll", false },
                { "NorvaVia.Environment.dll", false },
                { "NorvaVia.Services.dll", false },
            };

            foreach (var path in allFilePaths)
            {
                string extension = Path.GetExtension(path);
                string fileName = Path.GetFileName(path);

                // We only care about files that contain code, .dll & .exe.
                if (extension.Equals(".dll", StringComparison.InvariantCultureIgnoreCase) || extension.Equals(".exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logging.Debug("Checking signature of " + path);

                    // Check if file is one of the essential files.
                    foreach (var mustBeSignedFile in mustBeSignedEssentialFiles)
                    {
                        // Mark essential file as found.
                        if (!mustBeSignedFile.Value && fileName == mustBeSignedFile.Key)
                        {
                            mustBeSignedEssentialFiles[mustBeSignedFile.Key] = true;
                            break;
                        }
                    }

                    if (!CertificateUtils.CheckSignature(path))
                    {
                        Logging.Error("The file " + path + " is not signed by Examplesoft");
                        isValid = false;
                    }
                    else
                    {
                        Logging.Debug("Signature OK for " + path);
                    }
                }
            }

            // Check if all essential files have been found.
            bool containsAllEssentialFiles = true;
            foreach (var essentialFile in mustBeSignedEssentialFiles)
            {
                containsAllEssentialFiles &= essentialFile.Value;
            }
            return isValid && containsAllEssentialFiles;
        }
    }
}
