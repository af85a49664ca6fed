/*
 * Bundles diagnostic files into one zip saved in the documents app-data folder, then tells the
 * user its name. The archive gathers NorvaVia logs, Local Com Server logs, Tools ActiveX add-on
 * logs, a Windows Application event-log export, a system-information text file, the upgrade temp
 * folder and installer logs. Only the app-data, Local Com Server, add-on and installer log folders
 * are limited to files written in the last five months. Temporary files made for the archive are
 * deleted after it is saved.
 */
using System;
using System.IO;
using NorvaVia.Abstractions;
using Milaren.LocalComServer.Abstractions;
using Milaren.Utilities.Util;
using Milaren.Utilities.IO;

namespace Solnoto.ContextMenu
{
    public class SaveAllLogsToAFileCommand
    {
        private readonly INorvaViaEnvironment norvaViaEnvironment;
        private readonly ILocalComServerEnvironment localComServerEnvironment;
        private readonly IMessageService messageService;
        private readonly IIOManagerFactory fileManagerFactory;

        public SaveAllLogsToAFileCommand(INorvaViaEnvironment norvaViaEnvironment, ILocalComServerEnvironment localComServerEnvironment, IMessageService messageService, IIOManagerFactory fileManagerFactory)
        {
            this.norvaViaEnvironment = norvaViaEnvironment;
            this.localComServerEnvironment = localComServerEnvironment;
            this.messageService = messageService;
            this.fileManagerFactory = fileManagerFactory;
        }

        public void Execute(IDialogManager dialogManager)
        {
            // The message shows only the file name, not the folder it was saved in.
            string logFileName = GenerateLogfile();
            messageService.ShowMessage(string.Format(Properties.Resources.MessageTextZipFileCreated, logFileName), Properties.Resources.MessageTitleZipFileCreated, MessageButton.OK, Milaren.Utilities.UI.MessageIcon.Information, dialogManager);
        }

        private string GenerateLogfile()
        {
            // The name embeds the local time down to the second, so two saves within the same
            // second produce the same name.
            string filename = "NorvaVia logs_" + string.Format("{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now) + ".zip";
            using (var zipFile = new Ionic.Zip.ZipFile(filename))
            {
                zipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                // A file is kept when its last write plus five months is not before now. A file
                // written four months ago is kept; one written six months ago is skipped.
                int lastMonths = 5;

                Logging.Debug("Adding NorvaVia logs to zip file");
                // The folder entry is created even when no file passes the filter, so each section
                // appears in the archive.
                zipFile.AddDirectoryByName("NorvaVia");
                foreach (var file in this.fileManagerFactory.GetDirectoryFiles(norvaViaEnvironment.GetFolderPath(NorvaViaFolder.Logs)))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime.AddMonths(lastMonths) >= DateTime.Now)
                    {
                        zipFile.AddFile(file, "NorvaVia");
                    }
                }

                Logging.Debug("Adding NorvaVia Local Com Server logs to zip file");
                zipFile.AddDirectoryByName("Milaren Local Com Server");
                foreach (var file in this.fileManagerFactory.GetDirectoryFiles(localComServerEnvironment.GetFolderPath(LocalComServerFolder.Logs)))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime.AddMonths(lastMonths) >= DateTime.Now)
                    {
                        zipFile.AddFile(file, "Milaren Local Com Server");
                    }
                }

                Logging.Debug("Adding Milaren Tools ActiveX Add-on logs to zip file");
                string milarenToolsFolderPath = "Milaren Tools ActiveX Add-on";
                zipFile.AddDirectoryByName(milarenToolsFolderPath);
                var milarenToolsLogFolder = localComServerEnvironment.GetFolderPath(LocalComServerFolder.MilarenTools);
                // If the add-on folder is missing, only the empty entry is added.
                if (Directory.Exists(milarenToolsLogFolder))
                {
                    foreach (var file in Directory.GetFiles(milarenToolsLogFolder))
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        if (fileInfo.LastWriteTime.AddMonths(lastMonths) >= DateTime.Now)
                        {
                            zipFile.AddFile(file, milarenToolsFolderPath);
                        }
                    }
                }

                Logging.Debug("Adding Windows Event Logs to zip file");
                zipFile.AddDirectoryByName("Windows Event Logs");
                // A GUID-based temp name keeps separate runs from overwriting each other's export.
                var tempEvtxFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".evtx");
                LoggingUtility.GenerateMilarenEventViewerLogs(tempEvtxFile, LoggingUtility.EventLogStore.Application);
                // If the export produced no file, the step is logged and the archive is still
                // built without it.
                if (File.Exists(tempEvtxFile))
                {
                    // The entry is renamed so the archive shows Application.evtx instead of the
                    // GUID name.
                    zipFile.AddFile(tempEvtxFile, "Windows Event Logs").FileName = "Windows Event Logs\\Application.evtx";
                }
                else
                {
                    Logging.Error("Failed to create EVTX file");
                }

                Logging.Debug("Adding System Information to zip file");
                // GetTempFileName creates an empty file. It is written and closed before the
                // archive reads it.
                var systemInfoFile = Path.GetTempFileName();
                using (var writer = new StreamWriter(systemInfoFile))
                {
                    writer.WriteLine(LoggingUtility.GetSystemInformationContent());
                }
                // Added without a folder and renamed, so the file sits at the archive root.
                zipFile.AddFile(systemInfoFile).FileName = "System Information.txt";

                Logging.Debug("Adding GarmeNix logs to zip file");
                var tempFolderPath = norvaViaEnvironment.GetFolderPath(NorvaViaFolder.TemporaryUpgradePath);
                // The whole upgrade folder is added with its contents and no age filter.
                if (!string.IsNullOrEmpty(tempFolderPath))
                {
                    zipFile.AddDirectory(tempFolderPath, "GarmeNix");
                }
                
                // Only this section is guarded. A failure here logs a warning and the archive is
                // still saved, while an exception in any earlier step leaves Execute before the
                // message is shown.
                try
                {
                    string path = norvaViaEnvironment.GetInstallerLogsPath();
                    if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    {
                        Logging.Debug("Adding Milaren Tools msi logs to zip file");
                        string milarenToolsFolder = "Milaren Tools MSI Logs";
                        zipFile.AddDirectoryByName(milarenToolsFolder);
                        // Only installer logs matching this name pattern are included.
                        foreach (var file in Directory.GetFiles(path, "MilarenToolsInstallerLog*.log"))
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            if (fileInfo.LastWriteTime.AddMonths(lastMonths) >= DateTime.Now)
                            {
                                zipFile.AddFile(file, milarenToolsFolder);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Logging.Warning("Failed to add Milaren Tools MSI logs to zip file");
                    Logging.LogException(ex, Logging.GetModuleAndMethodName(), Logging.LogLevel.Debug);
                }

                zipFile.Save(Path.Combine(norvaViaEnvironment.GetFolderPath(NorvaViaFolder.MyDocumentsApplicationData), filename));

                // The temp files are deleted only after Save because the archive reads added files
                // when it saves. File.Delete does not throw for an absent file, such as an
                // event-log export that was never created.
                try
                {
                    File.Delete(tempEvtxFile);
                    File.Delete(systemInfoFile);
                }
                catch (Exception e)
                {
                    Logging.Debug("Could not delete event viewer temporary files");
                    Logging.LogException(e, Logging.GetModuleAndMethodName(), Logging.LogLevel.Debug);
                }
            }

            return filename;
        }
    }
}
