/*
 * Returns the id other components use: the stored DeviceId, per-user first and then machine-wide,
 * or, when neither is readable, the InstallationId from a separate tools key in the hive chosen by
 * isPerMachine.
 */
using Milaren.Utilities.Util;
using Microsoft.Win32;

namespace Milaren.Desktop.DeviceId
{
    public static class DeviceIdHelper
    {
        private const string MilarenToolsRegistryLocation = @"Software\Milaren\Milaren Tools";
        private const string InstallationIdRegistryKey = "InstallationId";

        /// <summary>
        /// Falls back only on null, so a blank machine-wide id is returned as it is.
        /// </summary>
        public static string GetDeviceId(bool isPerMachine)
        {
            var deviceId = DeviceIdChecker.GetLocalThenGlobalDeviceId();
            if(deviceId != null)
            {
                return deviceId;
            }
            Solnoto.Logging.Warning("Could not get DeviceId, using InstallationId instead", false);
            return GetInstallationId(isPerMachine);
        }

        public static string GetInstallationId(bool isPerMachine)
        {
            var registryUtilities = new RegistryUtilities(isPerMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser);
            string val;
            if(registryUtilities.GetValue(MilarenToolsRegistryLocation, InstallationIdRegistryKey, out val))
            {
                return val;
            }
            Solnoto.Logging.Warning("Could not get installation id", false);
            // An empty string rather than null when the InstallationId is absent too.
            return string.Empty;
        }
    }
}
