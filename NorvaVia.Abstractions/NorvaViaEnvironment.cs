/*
 * Resolves install-dependent settings (folders, registry values, logging and timeout options) for
 * a per-machine or per-user installation. The enums name the folders and registry values that
 * callers may ask for. The abstract base class takes a registry hive at construction and routes
 * registry reads and writes through a RegistryUtilities built on that hive. Subclasses supply what
 * differs by install type: the app data folder, the upgrade folder, the metric type, the file
 * checking interval and IsPerMachine. Most values come from either the Milaren Tools or the
 * NorvaVia registry location, with built-in defaults when a value is absent or out of range.
 */
using Milaren.Desktop.DeviceId;
using Milaren.Metrics.Reporter.Metrics;
using Solnoto;
using Milaren.Utilities.Util;
using Microsoft.Win32;
using System;
using System.IO;
using Milaren.Utilities;

namespace NorvaVia.Abstractions
{
    public enum NorvaViaFolder
    {
        Logs,
        TemporaryUpgradePath,
        MyDocumentsApplicationData
    };

    /// <summary>
    /// Member names are used verbatim as registry value names through ToString in the
    /// Get/SetRegistryValue methods, so renaming a member changes which registry value is read or
    /// written.
    /// </summary>
    public enum NorvaViaRegistryValueName
    {
        AltAuthenticationBaseUrl,
        AltContentBaseUrl,
        AltUploadBaseUrl,
        AutoUpgradesDisabled,
        AutoUpgradesURL,
        Version,
        AutoUpgradeTrack,
        RolloutID,
        DaysToKeepFilesInCache
    }

    public interface INorvaViaEnvironment
    {
        RegistryHive RegistryHive { get; }
        Metric.InstalationTypes MetricType { get; }
        RegistryUtilities RegistryUtilities { get; }

        /// <summary>
        /// Returns TimeSpan with file checking interval.
        /// </summary>
        TimeSpan GetFileCheckingInterval();

        /// <summary>
        /// Returns full path based on the provided NorvaViaFolder param.
        /// </summary>
        string GetFolderPath(NorvaViaFolder folder);

        /// <summary>
        /// Get debug logging setting. If Debug setting is not set returns false.
        /// </summary>
        /// <returns>True == log at Debug level, False otherwise. </returns>
        bool GetDebugLogging();

        bool SetDebugLogging(bool enabled);

        bool IsPerMachine();

        bool IsFedRampEnabled();

        /// <summary>
        /// Where the metrics are written to.
        /// Admin install  -> %ProgramData%\Milaren\Milaren Tools\Metrics; 
        /// User install   -> %LocalAppData%\Milaren\Milaren Tools\Metrics;
        /// </summary>
        /// <returns> Resolved full path.</returns>
        string GetMetricDataBasePath();

        string GetEnvironment();

        string GetDeviceId();

        string GetInstallerLogsPath();

        string GetMetricsEndpoint();

        int GetCopyFileTimeOut();


        bool IsOSSupported();

        bool GetRegistryValue(NorvaViaRegistryValueName valueName, out string value);

        bool SetRegistryValue(NorvaViaRegistryValueName valueName, string value);

        bool GetRegistryValue(NorvaViaRegistryValueName valueName, out int value);

        bool SetRegistryValue(NorvaViaRegistryValueName valueName, int value);
    }

    /// <summary>
    /// Derived classes fix the hive and the folder choices; the shared logic here only combines
    /// them with the registry and the special folders.
    /// </summary>
    public abstract class NorvaViaEnvironment : INorvaViaEnvironment
    {
        protected const string MilarenToolsMetricsFolder = @"Milaren\Milaren Tools\Metrics";
        protected const string MilarenToolsInstallerLogsFolder = @"Milaren\Milaren Tools\Logs";

        protected const string EnvironmentRegistryKey = "Environment";
        protected const string DefaultEnvironment = "Prod";
        protected const string DevEnvironment = "Dev";
        protected const string NorvaViaRegistryPath = @"Software\Milaren\NorvaVia";

        public abstract Metric.InstalationTypes MetricType { get; }

        public abstract TimeSpan GetFileCheckingInterval();

        public abstract string GetUpgradeServiceFolderPath();

        public abstract Environment.SpecialFolder GetAppDataFolder();

        public abstract bool IsPerMachine();

        public RegistryHive RegistryHive { get; }
        public RegistryUtilities RegistryUtilities { get; }

        /// <summary>
        /// The exposed hive and the RegistryUtilities instance come from the same argument, so they
        /// cannot disagree.
        /// </summary>
        protected NorvaViaEnvironment(RegistryHive hive)
        {
            RegistryHive = hive;
            RegistryUtilities = new RegistryUtilities(hive);
        }

        public string GetEnvironment()
        {
            // Reads from the Milaren Tools location rather than the NorvaVia location, and returns
            // "Prod" when the value is not found.
            if (RegistryUtilities.GetValue(Constants.MilarenToolsRegistryLocation, EnvironmentRegistryKey, out string env))
            {
                return env;
            }

            return DefaultEnvironment;
        }

        public string GetFolderPath(NorvaViaFolder folder)
        {
            // An enum value outside the three cases, such as one cast from an int, falls through
            // to the NotImplementedException below.
            switch (folder)
            {
                case NorvaViaFolder.Logs:
                    // Logs always go under the current user's local app data, whatever the install
                    // type, unlike the installer logs and metrics paths, which use
                    // GetAppDataFolder.
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milaren", "NorvaVia", "Logs");

                case NorvaViaFolder.TemporaryUpgradePath:
                    return GetUpgradeServiceFolderPath();

                case NorvaViaFolder.MyDocumentsApplicationData:
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            throw new NotImplementedException();
        }

        public virtual string GetDeviceId()
        {
            // Passes the install scope so the helper can pick the per-machine or per-user device
            // id.
            return DeviceIdHelper.GetDeviceId(IsPerMachine());
        }

        public string GetInstallerLogsPath()
        {
            // The constant is written with backslashes; Replace turns them into the platform
            // separator before combining.
            return Path.Combine(Environment.GetFolderPath(GetAppDataFolder()), MilarenToolsInstallerLogsFolder.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Where the metrics are written to.
        /// Admin install  -> %ProgramData%\Milaren\Milaren Tools\Metrics; 
        /// User install   -> %LocalAppData%\Milaren\Milaren Tools\Metrics;
        /// </summary>
        /// <returns> Resolved full path.</returns>
        public string GetMetricDataBasePath()
        {
            return Path.Combine(Environment.GetFolderPath(GetAppDataFolder()), MilarenToolsMetricsFolder.Replace('\\', Path.DirectorySeparatorChar));
        }

        public string GetMetricsEndpoint()
        {
            return Constants.MetricsEndpoint;
        }

        /// <summary>
        /// Get debug logging setting. If Debug setting is not set returns false.
        /// </summary>
        /// <returns>True == log at Debug level, False otherwise. </returns>
        public virtual bool GetDebugLogging()
        {
            Logging.Log($"Getting DebugLogging value from {RegistryHive.CurrentUser}", Logging.LogLevel.Debug);
            // The per-user value is checked first with an explicit CurrentUser hive, whatever hive
            // this instance was built with.
            bool found = RegistryUtilities.GetValue(Constants.NorvaViaRegistryLocation, Constants.DebugLoggingKey, out int log, RegistryHive.CurrentUser);
            // The machine-wide fallback applies only to LocalMachine instances; a per-user
            // instance returns false when the user value is missing.
            if (!found && RegistryHive == RegistryHive.LocalMachine)
            {
                Logging.Info("DebugLogging not set for the user.");
                Logging.Info("Getting DebugLogging value from {0}", RegistryHive.LocalMachine);

                found = RegistryUtilities.GetValue(Constants.NorvaViaRegistryLocation, Constants.DebugLoggingKey, out log, RegistryHive.LocalMachine);
            }

            if (found)
            {
                Logging.Info("DebugLogging found, value: {0}", log);
                // Only exactly 1 enables debug logging; a stored 2 or 0 both yield false.
                return log == 1;
            }

            Logging.Info("DebugLogging not found");
            return false;
        }

        public virtual bool SetDebugLogging(bool enabled)
        {
            // Always writes to CurrentUser, even on a LocalMachine instance; because
            // GetDebugLogging reads CurrentUser first, this value then takes precedence over any
            // machine-wide setting.
            return RegistryUtilities.SetValue(Constants.NorvaViaRegistryLocation, Constants.DebugLoggingKey, enabled ? 1 : 0, RegistryHive.CurrentUser);
        }

        public virtual int GetCopyFileTimeOut()
        {
            int fileCopyTimeOutSeconds = Constants.DefaultFileCopyTimeoutSeconds;

            // Accepts only 1 to 3599 seconds; a stored 0, a negative value or 3600 leaves the
            // default in place, as does a missing value.
            if (RegistryUtilities.GetValue(Constants.MilarenToolsRegistryLocation, Constants.ProcessFileTimeOutKey,
                                            out int fileCopyTimeOutSecondsRegValue) && (fileCopyTimeOutSecondsRegValue > 0 && fileCopyTimeOutSecondsRegValue < 3600))// Do not allow values above or equal to 1 hour. 
            {
                fileCopyTimeOutSeconds = fileCopyTimeOutSecondsRegValue;
            }
            return fileCopyTimeOutSeconds;
        }

        public bool IsFedRampEnabled()
        {
            try
            {
                // Only the exact string "1" enables FedRAMP mode; any registry failure is logged
                // and treated as disabled rather than thrown.
                return RegistryUtilities.GetValue(Constants.MilarenToolsRegistryLocation, Constants.FedRampModeRegistryKey, out string fedRampValue) && fedRampValue == "1";
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName());
                return false;
            }
        }

        public bool IsOSSupported()
        {
            bool is64OS = Environment.Is64BitOperatingSystem;

            //supporting only Win10 +
            Version minSupportedWin10Version = new Version(10, 0, 0, 0);

            // Both conditions must hold: a 32-bit Windows 10 gives false, as does a 64-bit system
            // reporting a version below 10.0.
            return Environment.OSVersion.Version >= minSupportedWin10Version && is64OS;
        }

        public virtual bool GetRegistryValue(NorvaViaRegistryValueName valueName, out string value)
        {
            RegistryHive? hive = null;
            // AutoUpgradesURL is always read from LocalMachine; every other string value passes a
            // null hive and leaves the choice to RegistryUtilities.
            if (valueName == NorvaViaRegistryValueName.AutoUpgradesURL)
            {
                hive = RegistryHive.LocalMachine;
            }
            return RegistryUtilities.GetValue(Constants.NorvaViaRegistryLocation, valueName.ToString(), out value, hive);
        }

        public virtual bool GetRegistryValue(NorvaViaRegistryValueName valueName, out int value)
        {
            // Integer reads pass no hive override, so AutoUpgradesURL gets no LocalMachine special
            // case here.
            return RegistryUtilities.GetValue(Constants.NorvaViaRegistryLocation, valueName.ToString(), out value);
        }

        public virtual bool SetRegistryValue(NorvaViaRegistryValueName valueName, string value)
        {
            // Writes use the NorvaVia location with no hive override, unlike SetDebugLogging,
            // which forces CurrentUser.
            return RegistryUtilities.SetValue(Constants.NorvaViaRegistryLocation, valueName.ToString(), value);
        }

        public virtual bool SetRegistryValue(NorvaViaRegistryValueName valueName, int value)
        {
            return RegistryUtilities.SetValue(Constants.NorvaViaRegistryLocation, valueName.ToString(), value);
        }
    }
}
