namespace Milaren.LocalComServiceIntegration
{
    /// <summary>
    /// One application the Local Com Server forwards to: its pipe, its executable and whether it
    /// runs for the whole machine (one pipe, no session suffix).
    /// </summary>
    public class ApplicationSettings
    {
        public string ApplicationName { get; set; }

        public string NamedPipe { get; set; }

        public string ExecutableURI { get; set; }

        public bool AllowLaunchAsSystem { get; set; }
    }
}
