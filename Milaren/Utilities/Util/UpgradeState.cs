/*
 * Records the version, SHA1 and status of the latest upgrade in a JSON file under a Milaren
 * folder. The constructor sets placeholder values, Load replaces them with what the file's first
 * line holds, and Save writes the whole object back on one line. If no file exists, Load first
 * creates one holding "{}". Both Load and Save get their path from GetFullFileName. That method
 * returns an empty path once any file creation has failed, so from then on both log and return
 * early.
 */
using System;
using System.IO;
using Solnoto;
using Newtonsoft.Json;

namespace Milaren.Utilities.Util
{
    /// <summary>
    /// Json.NET's default settings write this enum as its number (-1, 0 or 1), and a new instance
    /// holds INIT until Load reads a stored status.
    /// </summary>
    public enum UpgradeStateStatus
    {
        INIT = -1,
        FAILURE = 0,
        SUCCESS = 1
    }

    public class UpgradeState
    {
        /// <summary>
        /// Placeholders set by the constructor and kept whenever Load finds no usable path, an
        /// unreadable file or an empty first line.
        /// </summary>
        public const string INIT_VERSION = "0.0.0.0";
        public const string INIT_SHA1 = "0000";

        private const string FILE_NAME = "upgrade_state.json";

        /// <summary>
        /// Private, so Json.NET leaves it out of the file. Once true, it makes GetFullFileName
        /// return an empty path for the rest of this instance's life.
        /// </summary>
        private bool fileCreationFailed;

        public UpgradeState()
        {
            Version = INIT_VERSION;
            SHA1 = INIT_SHA1;
            WasUpgradeSuccessful = UpgradeStateStatus.INIT;
            fileCreationFailed = false;
        }

        [JsonProperty(PropertyName = "latest_upgrade_version")]
        public string Version { get; set; }
        [JsonProperty(PropertyName = "last_sha1")]
        public string SHA1 { get; set; }
        [JsonProperty(PropertyName = "latest_upgrade_status")]
        public UpgradeStateStatus WasUpgradeSuccessful { get; set; }

        public override string ToString()
        {
            return "UpgradeState - Version: " + Version + ", SHA1: " + SHA1 + ", Status: " + WasUpgradeSuccessful;
        }

        public void Load()
        {
            var fileName = GetFullFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                Logging.Info("UpgradeState file could not be loaded, using default values");
                return;
            }

            var jsonContent = string.Empty;

            if (!File.Exists(fileName))
            {
                try
                {
                    Logging.Info(fileName + " file doesn't exist, trying to create it");
                    // The Milaren folder may not exist yet, and File.CreateText fails without it.
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    using (var sw = File.CreateText(fileName))
                    {
                        sw.WriteLine("{}");
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex, "Error while creating file");
                    // Reading is still tried below. The flag only stops later calls from getting a
                    // path.
                    fileCreationFailed = true;
                }
            }

            try
            {
                using (var reader = new StreamReader(fileName))
                {
                    // Only the first line is read, which works because Save writes the JSON
                    // without formatting, on one line.
                    jsonContent = reader.ReadLine();
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e, "Loading UpgradeState from file failed");
                return;
            }

            if (string.IsNullOrEmpty(jsonContent))
            {
                Logging.Info("File is empty");
                return;
            }

            var loadedUpgradeState = JsonConvert.DeserializeObject<UpgradeState>(jsonContent);
            Version = loadedUpgradeState.Version;
            SHA1 = loadedUpgradeState.SHA1;
            WasUpgradeSuccessful = loadedUpgradeState.WasUpgradeSuccessful;
        }

        public void Save()
        {
            var fileName = GetFullFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                Logging.Info("UpgradeState file name can't be empty");
                return;
            }

            if (!File.Exists(fileName))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    // Creating the empty file first lets a creation failure be caught, logged and
                    // remembered before anything is serialized.
                    File.Create(fileName).Dispose();
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex, "UpgradeState file creation failed");
                    fileCreationFailed = true;
                    return;
                }
            }

            var jsonContent = JsonConvert.SerializeObject(this);
            // The file is overwritten whole, and an exception here is not caught.
            using (var writer = new StreamWriter(fileName))
            {
                writer.WriteLine(jsonContent);
            }
        }

        private string GetFullFileName()
        {
            var fileName = string.Empty;
            if (fileCreationFailed)
            {
                return fileName;
            }

            try
            {
                if (Environment.UserName != @"SYSTEM")
                {
                    fileName = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Milaren",
                    FILE_NAME);
                }
                else
                {
                    fileName = Path.Combine(
                    Path.GetTempPath(),
                    "Milaren",
                    FILE_NAME);
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Error while creating file path");
                return string.Empty;
            }

            Logging.Info("### File path for UpgradeState: " + fileName);

            return fileName;
        }
    }
}
