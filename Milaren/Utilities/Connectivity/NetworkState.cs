/*
 * Reports whether the service answers a ping request with the exact text "pong". A failed request
 * sleeps for a shared delay, then doubles that delay up to 30 seconds before returning false, so
 * repeated failing checks wait longer each time. A completed request resets the delay to 10 ms.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Solnoto;

namespace Milaren.Utilities.Connectivity
{
    public static class NetworkState
    {
        private static readonly string Url = System.Configuration.ConfigurationManager.AppSettings["PingUrl"] ?? "https://account.example/ping";
        private const int DEFAULT_SLEEP_MS = 10;
        private const int MAX_SLEEP_MS = 30000;
        /// <summary>
        /// Static, so the delay carries over between calls from any caller.
        /// </summary>
        private static int currentSleepTimeMs = DEFAULT_SLEEP_MS;
        public static bool GetIsInternetConnectionAvailable()
        {
            string response;
            using (var client = new ExtendedWebClient())
            {
                try
                {
                    // The program's appSettings "PingUrl" points the ping elsewhere (the stand-in server off Windows).
                    response = client.DownloadString(System.Configuration.ConfigurationManager.AppSettings["PingUrl"] ?? Url);
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex, Logging.GetModuleAndMethodName(), Logging.LogLevel.Debug, false);
                    //retry with exponential backoff so as to not overshadow the server with too many requests in case
                    //there is a network issue
                    Thread.Sleep(currentSleepTimeMs);
                    // From 10 ms the delay runs 20, 40 and so on to 20480; doubling that gives
                    // 40960, which is capped to 30000.
                    currentSleepTimeMs *= 2;
                    if (currentSleepTimeMs > MAX_SLEEP_MS)
                    {
                        currentSleepTimeMs = MAX_SLEEP_MS;
                    }
                    return false;
                }
            }

            // The reset happens on any completed download, even when the reply is not "pong".
            currentSleepTimeMs = DEFAULT_SLEEP_MS;

            Logging.Log("Message received: " + response, Logging.LogLevel.Debug);
            return response == "pong";
        }
    }
}
