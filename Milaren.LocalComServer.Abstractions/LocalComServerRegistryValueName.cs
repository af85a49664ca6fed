/*
 * Lists names of the local COM server's registry settings, from debug logging to a pass key.
 */
namespace Milaren.LocalComServer.Abstractions
{
    using System;

    [Serializable]
    public enum LocalComServerRegistryValueName
    {
        DebugLoggingEnabled,
        AllowedDomains,
        DebugLogging,
        PassKey
    }
}
