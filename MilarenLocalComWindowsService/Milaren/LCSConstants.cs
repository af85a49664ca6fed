/*
 * Holds the Global mutex names and the timing values shared by the processes that make up the
 * server.
 */
namespace Milaren
{
    /// <summary>
    /// Constant values to be used across all processes that make up Windows
    /// Local Com Server. This is the solution to multi user support.
    /// </summary>
    public static class LCSConstants
    {
        /// <summary>
        /// One in dat machine only, but across all users.
        /// </summary>
        public const string LCSOneInstanceSystemWideMutexName = @"Global\{2C7BC2CD-1E33-4306-BA6D-484B381D7B08}";
        public const string LCSServiceMutexName = @"Global\{9C81B65F-23F1-40D1-A90C-3A63DFB4CB9C}";

        /// <summary>
        /// 60000 ms is one minute.
        /// </summary>
        public const int LCSServiceDiscoveryTimerMs = 60000;

        // How long to wait when attempting to acquire the global single instance mutex.
        public const int SystemWideMutexAcquireWaitMs = 10000;
        /// <summary>
        /// With a 10000 ms wait per attempt, 13 attempts give at most 130 seconds of waiting.
        /// </summary>
        public const int SystemWideMutexAcquireRetries = 13;
    }
}
