/*
 * Wraps the registry calls the checker needs: string reads from HKLM or HKCU, string writes that
 * create the subkey as needed, and deletion of an HKCU subtree. Each hive is opened in the 64-bit
 * view, so a 32-bit process uses the same location as a 64-bit one rather than the redirected
 * WOW6432Node branch. Read problems the code detects surface as RegistryFailure with a Reason
 * text; other registry errors propagate as their own exceptions. The methods are virtual, so a
 * subclass can replace registry access.
 */
using System;
using Microsoft.Win32;

namespace Milaren.Desktop.DeviceId
{
    public class DeviceIdCheckerRegistryHandler
    {
        /// <summary>
        /// The reason is kept in its own field; the base Exception message is not set from it.
        /// </summary>
        public class RegistryFailure : Exception
        {
            public readonly string Reason;

            public RegistryFailure(string reason)
            {
                Reason = reason;
            }
        }

        /// <summary>
        /// Throws RegistryFailure for a null key name, a missing subkey or a value that is not
        /// REG_SZ, so REG_EXPAND_SZ is rejected too. When the value name does not exist,
        /// GetValueKind throws IOException instead, which callers catch as a general Exception.
        /// </summary>
        public virtual string ReadHKLMRegistryString(string registryKey, string valueName)
        {
            if (registryKey is null)
            {
                throw new RegistryFailure("Empty registry key specified");
            }

            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey registry = hklm.OpenSubKey(registryKey))
                {
                    if (registry is null)
                    {
                        throw new RegistryFailure($"Registry key \"{registryKey}\" not found.");
                    }
                    RegistryValueKind requestedValueKind = registry.GetValueKind(valueName);
                    if (requestedValueKind != RegistryValueKind.String)
                    {
                        throw new RegistryFailure($"Registry value kind for \"{valueName}\" is {requestedValueKind} instead of string.");
                    }
                    var requestedValue = registry.GetValue(valueName);
                    if (requestedValue is null)
                    {
                        throw new RegistryFailure($"Registry value \"{valueName}\" is null.");
                    }
                    return requestedValue.ToString();
                }
            }
        }

        /// <summary>
        /// Mirror of the HKLM reader for the current user's hive, with the same failure cases.
        /// </summary>
        public virtual string ReadHKCURegistryString(string registryKey, string valueName)
        {
            if (registryKey is null)
            {
                throw new RegistryFailure("Empty registry key specified");
            }

            using (RegistryKey hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                using (RegistryKey registry = hkcu.OpenSubKey(registryKey))
                {
                    if (registry is null)
                    {
                        throw new RegistryFailure($"Registry key \"{registryKey}\" not found.");
                    }
                    RegistryValueKind requestedValueKind = registry.GetValueKind(valueName);
                    if (requestedValueKind != RegistryValueKind.String)
                    {
                        throw new RegistryFailure($"Registry value kind for \"{valueName}\" is {requestedValueKind} instead of string.");
                    }
                    var requestedValue = registry.GetValue(valueName);
                    if (requestedValue is null)
                    {
                        throw new RegistryFailure($"Registry value \"{valueName}\" is null.");
                    }
                    return requestedValue.ToString();
                }
            }
        }

        /// <summary>
        /// CreateSubKey opens the subkey or creates it with any missing parents; a string argument
        /// makes SetValue store REG_SZ, the kind the readers require. Writing under HKLM without
        /// administrative rights throws.
        /// </summary>
        public virtual void SetHKLMRegistryString(string value, string subKeyName, string keyName)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey registry = hklm.CreateSubKey(subKeyName))
                {
                    registry.SetValue(keyName, value);
                }
            }
        }

        public virtual void SetHKCURegistryString(string value, string subKeyName, string keyName)
        {
            using (RegistryKey hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                using (RegistryKey registry = hkcu.CreateSubKey(subKeyName))
                {
                    registry.SetValue(keyName, value);
                }
            }
        }

        /// <summary>
        /// Deletes the subkey with everything below it; false makes an absent subkey a no-op.
        /// </summary>
        public virtual void DeleteHKCURegistry(string subKeyName)
        {
            using (RegistryKey hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                hkcu.DeleteSubKeyTree(subKeyName, false);
            }
        }
    }
}
