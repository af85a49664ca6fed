using System;
using System.Net;
using System.Windows.Forms;
using Milaren.Utilities.Net;

namespace Solnoto
{
    public class ExtendedWebClient : WebClient
    {
        public ExtendedWebClient() : base()
        {
            base.Proxy = new AutoProxy();
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest webRequest;

            try
            {
                string userAgent = GetUserAgentHeader();
                base.Headers.Add("User-Agent", userAgent);
            }
            catch
            {
                Logging.Log("Error adding the User-Agent Header to ExtendedWebClient", Logging.LogLevel.Info);
            }

            webRequest = base.GetWebRequest(address);

            // Increase/Infinite time when sending file data - No impact when sending json data.
            if (webRequest.GetType() == typeof(HttpWebRequest))
            {
                ((HttpWebRequest)webRequest).Timeout = System.Threading.Timeout.Infinite;
            }

            return webRequest;
        }

        public static string GetUserAgentHeader()
        {
            try
            {
                string milarenAppVersion = Application.ProductVersion;
                string osVersionString = Environment.OSVersion.Version.ToString();
                string userAgentArchitecture = GetUserAgentArchitecture();

                return string.Format("NorvaVia/{0};Windows/{1};{2}", milarenAppVersion, osVersionString, userAgentArchitecture);
            }
            catch
            {
                // This should never happen, but fail open.
            }

            return string.Empty;
        }

        public static string GetUserAgentArchitecture()
        {
            // https://learn.microsoft.com/en-us/windows/win32/winprog64/wow64-implementation-details
            // Check if this process is running under x86 emulation
            string processArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

            // need to check if the system is native ARM
            if (!processArchitecture.Equals("ARM64")) 
            {
                string nativeArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
                if (nativeArchitecture.Equals("ARM64"))
                {
                    // We are running under emulation. Return arm instead of x64
                    // Some x64 binaries can run under emulation but not others, this describes in header which environment we find ourselves in
                    return string.Format("arm-emulating-{0}", processArchitecture);
                }
            }

            return processArchitecture;
        }
    }
}
