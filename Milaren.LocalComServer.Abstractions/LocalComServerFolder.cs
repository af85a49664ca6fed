/*
 * Names the folders a caller may ask GetFolderPath for. The base environment maps only
 * DnsWarningSystemData, ComLogFiles and MilarenTools.
 */
namespace Milaren.LocalComServer.Abstractions
{
    using System;

    [Serializable]
    public enum LocalComServerFolder
    {
        DnsWarningSystemApplication,
        DnsWarningSystemData,
        LogFiles,
        ComLogFiles,
        ProgramFiles,
        Logs,
        RootInstallFolder,
        UserProfile,
        Upgrade,
        MilarenTools,
    }
}
