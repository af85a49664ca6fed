/*
 * Describes where a local COM server finds its settings and folders. This covers the registry hive
 * and helper, folder paths, debug logging and allowed domains, each read through a bool result
 * with an out value.
 */
namespace Milaren.LocalComServer.Abstractions
{
    using Microsoft.Win32;
    using System.Collections.Generic;
    using Milaren.Utilities.Util;

    public interface ILocalComServerEnvironment
    {
        RegistryHive RegistryHive { get; }

        RegistryUtilities RegistryUtilities { get; }

        string GetFolderPath(LocalComServerFolder folder);

        /// <summary>
        /// The flag comes back as an int, not a bool, through the out value.
        /// </summary>
        bool GetDebugLoggingEnabled(out int value);

        bool SetDebugLoggingEnabled(bool value);

        bool GetAllowedDomains(out IEnumerable<string> value);
    }
}
