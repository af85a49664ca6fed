/*
 * A log4net pattern converter that writes an application data folder path, either local or
 * roaming, depending on whether LOCALAPPDATA is set.
 */
using log4net.Util;
using System;
using System.IO;

namespace Solnoto
{
    public class SpecialFolderPatternConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            string localAppPath = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            if (string.IsNullOrEmpty(localAppPath))
            {
                writer.Write(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
            else
            {
                // Only whether the variable is set is checked; the path written comes from
                // GetFolderPath, not from the variable's value.
                writer.Write(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            }
        }
    }
}
