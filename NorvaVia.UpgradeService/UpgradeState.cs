/*
 * Persists the result of the latest upgrade (version, SHA1 and an INIT/FAILURE/SUCCESS status) as
 * a one-line JSON file and restores it later. A new instance holds placeholder values. Load
 * overwrites them from the file and Save writes the current values back, and both find the same
 * per-user path through getFullFileName. A private flag shared by all three turns later file work
 * on the same instance into a no-op once creating the file has failed.
 */
using System;
using System.IO;

using Solnoto;

using Newtonsoft.Json;

namespace NorvaVia.UpgradeService
{
    /*UpgradeState - A class that keeps track of upgrade status*/
    public enum UpgradeStateStatus
    {
        /// <summary>
        /// INIT marks an instance that has never loaded a real result; Newtonsoft writes these
        /// members as the integers -1, 0 and 1 by default.
        /// </summary>
        INIT = -1,
        FAILURE = 0,
        SUCCESS = 1,
    }
    
    public class UpgradeState
    {
        [JsonProperty(PropertyName = "latest_upgrade_version")]
        public String Version { get; set; }

        [JsonProperty(PropertyName = "last_sha1")]
        public String SHA1 { get; set; }

        [JsonProperty(PropertyName = "latest_upgrade_status")]
        public UpgradeStateStatus WasUpgradeSuccessful { get; set; }
        /// <summary>
        /// Placeholder values set by the constructor. Load also ends with these when the file holds
        /// only "{}", because deserialization starts from a freshly constructed instance.
        /// </summary>
        public const String INIT_VERSION = "0.0.0.0";
        public const String INIT_SHA1 = "0000";

        // file related declerations
        const String fileName = "upgrade_state.json";
        /// <summary>
        /// Private, so it is not serialized. Once true, getFullFileName returns "" and both Load
        /// and Save stop early.
        /// </summary>
        private bool fileCreationFailed;

        public override String ToString()
        {
            return "UpgradeState - "
                + "Version: " + Version + ", "
               + "SHA1: " + SHA1 + ", "
                + "Status: " + WasUpgradeSuccessful
                ;
        }

        /***
         *  
         *   File Operations
         *   
         ***/

        private String getFullFileName()
        {
            String fullFileName = "";

            // The empty string is the shared "no usable path" signal that Load and Save check.
            if (fileCreationFailed)
                return fullFileName;

            try
            {
                /*if not system, on win7 system will always run this service*/
                if (Environment.UserName != "SYSTEM")
                {
                    // UserName "SYSTEM" will return Windows/SysWOW64/config/systemprofile which is not what we want
                    fullFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milaren", fileName);
                }
                else
                {
                    // The SYSTEM account gets the temp directory instead of the profile folder;
                    // both branches end in the same subfolder and file name.
                    fullFileName = Path.Combine(Path.GetTempPath(), "Milaren", fileName);
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e, "Error while creating file path");
                return "";
            }

            Logging.Info("### File path for UpgradeState: " + fullFileName);
            return fullFileName;
        }
        public void Load()
        {
            String fullFileName = getFullFileName();
            if (fullFileName == "")
            {
                Logging.Info("UpgradeState file could not be loaded, using default values");
                return;
            }

            String contents = "";
            // create file in case it doesn't exist, in order to avoid null reference exception
            if (! File.Exists(fullFileName))
            {
                try
                {
                    Logging.Info(fullFileName + " file doesn't exist, trying to create it");
                    Directory.CreateDirectory(Path.GetDirectoryName(fullFileName));
                    // Seeds the new file with "{}" so the read below gets valid JSON, which
                    // deserializes to the defaults.
                    using (StreamWriter stream = File.CreateText(fullFileName))
                    {
                        stream.WriteLine("{}");
                    }
                }
                catch (Exception e)
                {
                    Logging.LogException(e, "Error while creating file");
                    // Reading is still attempted below; the flag only stops later calls.
                    fileCreationFailed = true;
                }
            }

            try
            {
                using (var reader = new StreamReader(fullFileName))
                {
                    // Only the first line is read. This matches Save, which writes the unindented
                    // JSON from SerializeObject as a single line.
                    contents = reader.ReadLine();
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e, "Loading UpgradeState from file failed");
                return;
            }

            if (String.IsNullOrEmpty(contents))
            {
                Logging.Info("File is empty");
                return;
            }

            // Fields are copied one by one because deserialization builds a separate object
            // instead of filling this one.
            UpgradeState u = JsonConvert.DeserializeObject<UpgradeState>(contents);
            Version = u.Version;
            SHA1 = u.SHA1;
            WasUpgradeSuccessful = u.WasUpgradeSuccessful;
        }

        public void Save()
        {
            String fullFileName = getFullFileName();
            if (fullFileName == "")
            {
                Logging.Info("UpgradeState file name can't be empty");
                return;
            }

            if (!File.Exists(fullFileName))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fullFileName));
                    // Disposing at once releases the handle so the StreamWriter below can open the
                    // file.
                    File.Create(fullFileName).Dispose();
                }
                catch (Exception e)
                {
                    Logging.LogException(e, "UpgradeState file creation failed");
                    fileCreationFailed = true;
                    return;
                }
            }

            // serialize JSON
            var json = JsonConvert.SerializeObject(this);

            // StreamWriter without append truncates the file, so each Save replaces the whole
            // previous record.
            using (StreamWriter stream = new StreamWriter(fullFileName))
            {
                stream.WriteLine(json);
            }
        }

        public UpgradeState()
        {
            Version = INIT_VERSION;
            SHA1 = INIT_SHA1;
            WasUpgradeSuccessful = UpgradeStateStatus.INIT;
            fileCreationFailed = false;
        }
    }
}
