namespace NorvaVia.Environment.PerMachine
{
    /// <summary>
    /// These names are used to access registry values under the Milaren Edit VDI (Virtual Desktop Infrastructure) registry location.
    /// </summary>
    public enum NorvaViaRegistryVDIValueName
    {
        EnableChromeCheck,
        EnableEdgeCheck,
        EnableFirefoxCheck,
        EnableIECheck,
        FileCheckIntervalMilliseconds
    }
}
