/*
 * Reads the installed .NET Framework 4.x release number from the local machine registry through
 * RegistryUtilities and compares it with a fixed minimum. GetDotNetVersion returns -1 when the
 * value can't be read, so IsDotNetVersionValid then reports false.
 */
using Microsoft.Win32;

namespace Milaren.Utilities.Util
{
    public class DotNetVersionChecker : IDotNetVersionChecker
    {
        // Release = "528040" -> 4.8 or later
        private const int MIN_DOT_NET_VERSION = 528040;
        private readonly RegistryUtilities registryUtilities;

        public DotNetVersionChecker(RegistryUtilities registryUtilities)
        {
            this.registryUtilities = registryUtilities;
        }

        public bool IsDotNetVersionValid()
        {
            return GetDotNetVersion() >= MIN_DOT_NET_VERSION;
        }

        public int GetDotNetVersion()
        {
            // The tuple carries the hive, the view, the subkey path and the value name for one
            // lookup.
            var key = System.Tuple.Create(
                RegistryHive.LocalMachine,
                RegistryView.Default,
                @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full",
                "Release");

            int dotNetVersion;
            if (!registryUtilities.GetValue(key, out dotNetVersion))
            {
                // Couldn't get .NET version
                return -1;
            }

            return dotNetVersion;
        }
    }
}
