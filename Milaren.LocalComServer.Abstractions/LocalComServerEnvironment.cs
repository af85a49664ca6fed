/*
 * Implements the environment over one registry hive picked by the subclass. The constructor stores
 * that hive and builds a RegistryUtilities for it. Every registry setting is then read or written
 * through that helper under one fixed subkey. Folder paths come from the machine-wide or per-user
 * application data folders, not from the registry. All members are virtual, so a subclass can
 * replace any of them.
 */
namespace Milaren.LocalComServer.Abstractions
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Milaren.Utilities.Util;

    public abstract class LocalComServerEnvironment : ILocalComServerEnvironment
    {
        /// <summary>
        /// DebugLogging is a value under this key, and the allowed domains sit in its Domains child
        /// key.
        /// </summary>
        private const string SubKey = @"Software\Milaren\Milaren Local Com Service";

        protected LocalComServerEnvironment(RegistryHive hive)
        {
            RegistryHive = hive;
            RegistryUtilities = new RegistryUtilities(hive);
        }

        /// <inheritdoc/>
        public RegistryHive RegistryHive { get; }

        /// <inheritdoc/>
        public RegistryUtilities RegistryUtilities { get; }

        /// <inheritdoc/>
        public virtual string GetFolderPath(LocalComServerFolder folder)
        {
            switch (folder)
            {
                case LocalComServerFolder.DnsWarningSystemData:
                    return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "Milaren",
                        "Milaren Local Com Server");

                // Both folders give the same per-user path, ending in a Logs folder.
                case LocalComServerFolder.MilarenTools:
                case LocalComServerFolder.ComLogFiles:
                    return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Milaren",
                        "Milaren Tools ActiveX Add-on",
                        "Logs");
            }

            // Any other folder, such as LogFiles or UserProfile, reaches this throw.
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public virtual bool GetDebugLoggingEnabled(out int value) =>
            this.RegistryUtilities.GetValue(SubKey, "DebugLogging", out value);

        /// <inheritdoc/>
        public virtual bool SetDebugLoggingEnabled(bool value) =>
            this.RegistryUtilities.SetValue(SubKey, "DebugLogging", value ? 1 : 0);

        /// <inheritdoc/>
        public virtual bool GetAllowedDomains(out IEnumerable<string> value)
        {
            // The 64-bit view is tried first. Because || short-circuits, the 32-bit view is read
            // only when that call returns false, and its out value then replaces the first one.
            return
                this.RegistryUtilities.GetValueNamesInView(RegistryView.Registry64, SubKey + @"\Domains", out value) ||
                this.RegistryUtilities.GetValueNamesInView(RegistryView.Registry32, SubKey + @"\Domains", out value);
        }
    }
}
