/*
 * Gives per-machine folder locations for the local COM server: the constructor passes the
 * LocalMachine hive to the base class, and GetFolderPath builds the program and log folders under
 * the per-machine installation directory and hands every other folder to GetInstallFolderPath.
 */
using System;
using Milaren.LocalComServer.Abstractions;
using Milaren.Utilities.Interop;
using Microsoft.Win32;
using System.IO;
using Milaren.Utilities.Util;

namespace Milaren.LocalComServer.Environment.PerMachine
{
    public partial class LocalComServerEnvironmentPerMachine : LocalComServerEnvironment
    {
        public LocalComServerEnvironmentPerMachine() : base(RegistryHive.LocalMachine)
        {
        }

        public override string GetFolderPath(LocalComServerFolder folder)
        {
            switch (folder)
            {
                case LocalComServerFolder.ProgramFiles:
                    return Path.Combine(FileSystemUtils.PerMachineInstallationDirectory, "Milaren",
                        "Milaren Local Com Server");
                // Logs sits inside the ProgramFiles folder, so both paths must change together.
                case LocalComServerFolder.Logs:
                    return Path.Combine(FileSystemUtils.PerMachineInstallationDirectory, "Milaren",
                        "Milaren Local Com Server", "Logs");
                default:
                    return GetInstallFolderPath(folder);
            }
        }
    }
}
