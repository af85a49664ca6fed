/*
 * Strips a file from the File MRU lists kept under every version subkey of the user's
 * Software\Microsoft\Office key, for the Word, Excel and PowerPoint subkeys. DeleteMru enumerates
 * the version subkeys and calls DeleteFromList for each application's list. A missing Office key
 * ends it quietly, and any exception is logged at debug level instead of being thrown.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace Solnoto.Util
{
    /// <summary>
    /// Removes a file from the Microsoft Office most recently used lists of the user, so a cached copy
    /// is not offered again after it was uploaded.
    /// </summary>
    internal static class MSMruList
    {
        private const string OfficeRegistryLocation = @"Software\Microsoft\Office";

        public static void DeleteMru(string fileName)
        {
            try
            {
                using (var office = Registry.CurrentUser.OpenSubKey(OfficeRegistryLocation))
                {
                    if (office == null)
                    {
                        return;
                    }
                    foreach (string version in office.GetSubKeyNames())
                    {
                        foreach (string application in new[] { "Word", "Excel", "PowerPoint" })
                        {
                            DeleteFromList($@"{OfficeRegistryLocation}\{version}\{application}\File MRU", fileName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName(), Logging.LogLevel.Debug);
            }
        }

        private static void DeleteFromList(string location, string fileName)
        {
            using (var list = Registry.CurrentUser.OpenSubKey(location, true))
            {
                if (list == null)
                {
                    return;
                }
                // An entry matches when its string value ends with the file name, ignoring case.
                // For example, "report.docx" also removes an entry for "myreport.docx" or for a
                // file of that name in another folder. Non-string values count as empty and never
                // match.
                foreach (string item in list.GetValueNames().Where(name => (list.GetValue(name) as string ?? string.Empty).EndsWith(fileName, StringComparison.OrdinalIgnoreCase)))
                {
                    Logging.Debug("Removing {0} from {1}", fileName, location);
                    list.DeleteValue(item);
                }
            }
        }
    }
}
