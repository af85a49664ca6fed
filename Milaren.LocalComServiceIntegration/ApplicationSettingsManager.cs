/*
 * Gives ApplicationHandler the settings of one named application from a JSON file in the
 * assembly's folder. It also reads server flags and installed hot fixes from the registry. Every
 * lookup rereads and deserializes the file, so edits take effect on the next request. The hot-fix
 * list is read at most once per process and kept in a static task shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Milaren.Utilities.Util;
using Newtonsoft.Json;

namespace Milaren.LocalComServiceIntegration
{
    /// <summary>
    /// Reads the applications from ApplicationSettings.json beside this assembly (executables are
    /// relative to that folder) and the server settings from the registry: HKLM for a per-machine
    /// installation, HKCU otherwise.
    /// </summary>
    public class ApplicationSettingsManager : IApplicationSettingsManager
    {
        public const string SettingsFileName = "ApplicationSettings.json";
        private const string ServiceRegistryLocation = @"Software\Milaren\Milaren Local Com Service";
        private const string HotFixesRegistryLocation = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Hotfix";

        /// <summary>
        /// Static, so one cached task serves every instance regardless of its hive.
        /// </summary>
        private static Task<IEnumerable<string>> windowsHotFixes;

        private readonly RegistryUtilities registryUtilities;
        private readonly string folder;

        public ApplicationSettingsManager(bool perMachine)
        {
            registryUtilities = new RegistryUtilities(perMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser);
            // The folder comes from the assembly's CodeBase URI converted to a local path;
            // settings file and executables are resolved against it.
            folder = Path.GetDirectoryName(new Uri(typeof(ApplicationSettingsManager).Assembly.CodeBase).LocalPath);
        }

        public ApplicationSettings GetSettings(string applicationName)
        {
            // File and JSON errors propagate to the caller; nothing here catches them.
            var applications = JsonConvert.DeserializeObject<List<ApplicationSettings>>(File.ReadAllText(Path.Combine(folder, SettingsFileName)));
            // Names match ignoring case, and the first match wins when names repeat.
            var settings = applications.FirstOrDefault(application => string.Equals(application.ApplicationName, applicationName, StringComparison.OrdinalIgnoreCase));
            if (settings != null)
            {
                // Path.Combine returns the second part unchanged when it is already rooted, so
                // absolute executable paths are kept. The combined path is written back onto the
                // deserialized object.
                settings.ExecutableURI = Path.Combine(folder, settings.ExecutableURI);
            }
            // Null when no application matches.
            return settings;
        }

        public bool IsInternetExplorerMixedModeEnable()
        {
            int value;
            // True only when the value can be read and equals 1.
            return registryUtilities.GetValue(ServiceRegistryLocation, "InternetExplorerMixedMode", out value) && value == 1;
        }

        /// <summary>
        /// Reads the installed Windows hot fixes once per process and keeps them.
        /// </summary>
        public Task<IEnumerable<string>> GetWindowsHotFixesAsync()
        {
            return windowsHotFixes ?? (windowsHotFixes = Task.Run(() =>
            {
                IEnumerable<string> hotFixes;
                // Always reads HKLM in the 64-bit view, whatever hive this instance was built for.
                // The hot fixes are the subkey names.
                if (!registryUtilities.GetSubKeysInView(RegistryView.Registry64, HotFixesRegistryLocation, out hotFixes, RegistryHive.LocalMachine))
                {
                    // A failed read yields an empty sequence instead of an error.
                    hotFixes = Enumerable.Empty<string>();
                }
                return hotFixes;
            }));
        }
    }
}
