using Solnoto;
using Milaren.Metrics.Reporter.Metrics;
using Milaren.Utilities;
using Milaren.Utilities.Util;
using System;
using System.IO;

namespace NorvaVia.Environment.PerMachine
{
    /// <summary>
    /// NorvaViaEnvironmentPerMachine file is responsible for providing all the environment specific details to any Milaren Edit component for Per Machine installation.
    /// This overrides all the common properties/functions implemented in NorvaVia.Abstractions.NorvaViaEnvironment
    /// If you are adding/changing any new variable add it to abstraction so that same is applicable for PerUser installation also.
    /// </summary>
    public class NorvaViaEnvironmentPerMachine : Abstractions.NorvaViaEnvironment
    {
        public NorvaViaEnvironmentPerMachine() : base(Microsoft.Win32.RegistryHive.LocalMachine)
        {
        }

        public override Metric.InstalationTypes MetricType => Metric.InstalationTypes.PerMachine;

        /// <summary>
        /// Get file check interval from registry to check the edited file is changed or not. Default interval is 1 sec.
        /// </summary>
        public override TimeSpan GetFileCheckingInterval()
        {
            TimeSpan interval;
            try
            {
                if (!RegistryUtilities.GetValue(Constants.NorvaViaVDIRegistryLocation, NorvaViaRegistryVDIValueName.FileCheckIntervalMilliseconds.ToString(), out int fileCheckIntervalMilliseconds))
                {
                    return TimeSpan.FromMilliseconds(1000);
                }
                else
                {
                    //Keep a min check interval of 1000ms even if registry value is lower
                    if (fileCheckIntervalMilliseconds < 1000)
                    {
                        interval = TimeSpan.FromMilliseconds(1000);
                    }
                    else if (fileCheckIntervalMilliseconds > 2500)
                    {
                        //Upper limit of 2.5 secs (2500 ms)
                        interval = TimeSpan.FromMilliseconds(2500);
                    }
                    else
                    {
                        interval = TimeSpan.FromMilliseconds(fileCheckIntervalMilliseconds);
                    }
                }
            }
            catch (Exception)
            {
                interval = TimeSpan.FromMilliseconds(1000);
            }

            Logging.Info("Checking for files changes every {0} milliseconds", interval.TotalMilliseconds);
            return interval;
        }
        public override string GetUpgradeServiceFolderPath()
        {
            return Path.Combine(FileSystemUtils.PerMachineInstallationDirectory, "Milaren", "Milaren Edit", "Logs");
        }

        public override bool IsPerMachine()
        {
            return true;
        }

        public override System.Environment.SpecialFolder GetAppDataFolder()
        {
            return System.Environment.SpecialFolder.CommonApplicationData;
        }
    }
}
