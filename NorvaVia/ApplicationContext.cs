/*
 * Works out the per-user documents folder for the app and makes sure it exists. Initialize must
 * run before ApplicationDocumentsPath is read, because the property stays null until then.
 */
using System;
using System.IO;
using Solnoto.Util;

namespace Solnoto
{
    internal class ApplicationContext : IApplicationContext
    {

        public string ApplicationDocumentsPath { get; private set; }

        public void Initialize()
        {
            // An unset or empty LOCALAPPDATA variable switches to the roaming ApplicationData
            // folder instead of the local one.
            if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("LOCALAPPDATA")))
            {
                this.ApplicationDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                                                + @"\Milaren\NorvaVia\Documents\".Replace('\\', Path.DirectorySeparatorChar);
            }
            else
            {
                this.ApplicationDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                                                + @"\Milaren\NorvaVia\Documents\".Replace('\\', Path.DirectorySeparatorChar);
            }

            if (!Directory.Exists(this.ApplicationDocumentsPath))
            {
                Directory.CreateDirectory(this.ApplicationDocumentsPath);
            }
        }
    }
}
