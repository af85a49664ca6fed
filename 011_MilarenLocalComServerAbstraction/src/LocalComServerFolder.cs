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
    }
}
