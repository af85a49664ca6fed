/*
 * Decides whether this assembly runs from a Program Files folder, which it treats as a per-machine
 * install, and from that picks shared or per-user application data as the execution folder.
 */
using System;
using System.Reflection;

namespace PostureCheck
{
    internal class ExecutionContext
    {
        private static string assemblyLocation = string.Empty;

        internal static bool IsPerMachine => IsPerMachineInstall(AssemblyLocation);

        internal static Environment.SpecialFolder ExecutionFolderPath => IsPerMachine ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData;

        private static string AssemblyLocation
        {
            get
            {
                // An empty cache means the location has not been read yet, so a blank Location is
                // fetched again on every access.
                if (string.IsNullOrWhiteSpace(assemblyLocation))
                {
                    assemblyLocation = Assembly.GetExecutingAssembly().Location;
                }
                return assemblyLocation;
            }
        }

        private static bool IsPerMachineInstall(string assemblyLocation)
        {
            // This is a case-insensitive prefix match against both Program Files roots, so a path
            // under either one counts as per-machine.
            return assemblyLocation.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.InvariantCultureIgnoreCase) ||
                   assemblyLocation.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
