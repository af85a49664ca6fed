/*
 * Finds the friendly name of the program associated with a file extension by querying shell
 * associations through AssocQueryString. It tries the edit, open and read verbs and then no verb,
 * and keeps the first verb that resolves. A result whose executable is OpenWith.exe in the system
 * directory has its name replaced with NorvaVia.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using Solnoto.Interop;
using Solnoto.Util;

namespace Solnoto
{
    public class MilarenAppName
    {
        public MilarenAppName(IFileExtensionValidator fileExtension)
        {
            this.fileExtension = fileExtension;
        }

        private readonly IFileExtensionValidator fileExtension;

        /// <summary>
        /// Overload that throws away the verb.
        /// </summary>
        public bool AppForExtension(string extension, out string appName)
        {
            string verb;
            return this.AppForExtension(extension, out appName, out verb);
        }

        public bool AppForExtension(string extension, out string appName, out string verb)
        {
            // e.g. ".txt" => "Notepad"
            var sw = new Stopwatch();
            sw.Start();

            appName = null;
            verb = null;

            // Invalid extensions return false with both outputs null and make no native call.
            if (this.fileExtension.IsInvalidExtension(extension))
            {
                // Running Query for an empty or null string may cause a warning in OpenWith.exe dialog, so, prevent that.
                return false; // we don't want to show a message to the user, in this case
            }

            var verbs = new[] { "edit", "open", "read", null };
            var verbEnumerator = verbs.GetEnumerator();
            bool foundAppForVerb = false;
            // The loop stops after the first verb whose friendly name resolves and whose
            // executable query either succeeds or fails with no association. Example: if edit has
            // no association and open does, appName and verb come from open.
            while (verbEnumerator.MoveNext() && !foundAppForVerb)
            {
                try
                {
                    appName = this.AppForExtension(ASSOCSTR.ASSOCSTR_FRIENDLYAPPNAME, extension, (string)verbEnumerator.Current);
                    verb = (string)verbEnumerator.Current;
                    foundAppForVerb = true;
                }
                catch (Win32Exception ex)
                {
                    // Both the no-association error and any other Win32 error leave
                    // foundAppForVerb false, so the next verb is tried either way.
                    if (ex.NativeErrorCode == SystemErrorCodes.ErrorNoAssociation)
                    {
                        continue;
                    }
                }

                if (foundAppForVerb)
                {
                    // Sometimes we may execute the OpenWith.exe dialog location. We don't want to select this option.
                    string executablePath = string.Empty;
                    try
                    {
                        executablePath = this.AppForExtension(ASSOCSTR.ASSOCSTR_EXECUTABLE, extension, verb);
                        if (string.Equals(executablePath, Path.Combine(Environment.SystemDirectory, "OpenWith.exe"), StringComparison.OrdinalIgnoreCase))
                        {
                            // forcefully rename
                            appName = @"NorvaVia";
                        }
                    }
                    catch (Win32Exception wex)
                    {
                        // Any other error on the executable query rejects this verb and moves on,
                        // but appName and verb keep the values just set; if no later verb
                        // succeeds, they are returned along with false.
                        if (wex.NativeErrorCode != SystemErrorCodes.ErrorNoAssociation)
                        {
                            foundAppForVerb = false;
                        }
                    }
                }
            }

            sw.Stop();
            Logging.Log("Elapsed time for app_for_extension: " + sw.Elapsed.TotalMilliseconds);

            return foundAppForVerb;
        }

        private static bool Succeeded(int hr)
        {
            return (hr >= 0);
        }

        private string AppForExtension(ASSOCSTR str, string extension, string verb)
        {
            uint pcchOut = 0;
            // The first call passes a null buffer, so the API only reports the required length,
            // terminator included, in pcchOut; the second call fills a buffer of that size.
            int hr = NativeMethods.AssocQueryString(ASSOCF.ASSOCF_VERIFY | ASSOCF.ASSOCF_INIT_IGNOREUNKNOWN, str,
                extension, verb, null, ref pcchOut);

            if (!Succeeded(hr))
            {
                // The HRESULT becomes the exception's NativeErrorCode, which the caller compares
                // with ErrorNoAssociation.
                throw new Win32Exception(hr);
            }

            var bufferedString = new StringBuilder((int)pcchOut);
            hr = NativeMethods.AssocQueryString(ASSOCF.ASSOCF_VERIFY | ASSOCF.ASSOCF_INIT_IGNOREUNKNOWN, str,
                extension, verb, bufferedString, ref pcchOut);

            if (!Succeeded(hr))
            {
                throw new Win32Exception(hr);
            }

            return bufferedString.ToString();
        }
    }
}
