using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace Milaren.Utilities
{
    /// <summary>
    /// Determine which component of milaren tools has made the native messaging host request
    /// See: JIRA EUR-10987 - Native Messaging Logging: track component responsible for invoking messaging host
    /// </summary>
    public class MilarenComponent
    {
        // This keys originates from the LCS (Life Cycle Service), we use it to identify
        // when a native messaging request has come from the LCS (Life Cycle Service)
        private const string NorvaViaApp = "norvavia";
        private const string MilarenSmartCardApp = "boxsmartcard";
        private const string LCSApplicationNameKey = "lcs-application-name";

        /// <summary>
        /// Attempt to get the lcs-application-name key from the request and return the associated component.
        /// </summary>
        /// <param name="request">Object with native messaging request</param>
        /// <returns>Name of Milaren Component responsible for triggering the native messaging request</returns>
        public static Components GetComponentFromRequest(JObject request)
        {
            var applicationName = request[LCSApplicationNameKey];
            if (applicationName != null)
            {
                switch (applicationName.ToString().ToLower())
                {
                    case NorvaViaApp:
                        return Components.NorvaViaWindows;
                    case MilarenSmartCardApp:
                        return Components.MilarenSmartCard;
                }
            }

            return Components.Unknown;
        }

        /// <summary>
        /// Add new key lcs-application-name to request
        /// </summary>
        /// <param name="request">Native messaging request in JSON string format</param>
        /// <param name="applicationName">Name of Milaren Tools component</param>
        /// <returns>Updated request in JSON string format containing applicationName</returns>
        public static string AddComponentNameToRequest(string request, string applicationName)
        {
            try
            {
                // Parse JSON string into JSON object
                JObject obj = JObject.Parse(request);

                obj.Add(LCSApplicationNameKey, applicationName);                    
                request = obj.ToString();
            }
            catch (System.Exception exception)
            {
                Solnoto.Logging.LogException(exception, "Unable to add lcs-application-name key to data: " + request, Solnoto.Logging.LogLevel.Err, false);
            }

            return request;
        }

        // Please Note: if you add/remove/modify these values update LCSAppCallerFindUserView in lcs-shared/src/constants/index.ts
        public enum Components
        {
            [Description("NorvaVia Windows")]
            NorvaViaWindows,
            [Description("Com Server")]
            ComServer,
            [Description("Upgrade Service")]
            UpgradeService,
            [Description("Device Trust")]
            DeviceTrust,
            [Description("Milaren SmartCard")]
            MilarenSmartCard,
            [Description("Unknown")]
            Unknown,
            // Names of the same component that callers of other versions use.
            [Description("Edit")]
            Edit,
            [Description("Solnoto")]
            Solnoto,
            [Description("NorvaVia")]
            NorvaVia
        }
    }
}
