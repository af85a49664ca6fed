/*
 * Abstract sink for the checker's deferred outcome events: a created id, a changed id with its old
 * value, error tags, and a check skipped because stored data was newer; each call carries the
 * caller's file path.
 */
using System.Runtime.CompilerServices;

namespace Milaren.Desktop.DeviceId
{
    public abstract class DeviceIdCheckerMetrics
    {
        public abstract void RecordNewDeviceIdCreated([CallerFilePath] string filePath = null);
        public abstract void RecordDeviceIdChanged(string oldDeviceId, [CallerFilePath] string filePath = null);
        public abstract void RecordDeviceIdGeneratorError(string errorInfo, [CallerFilePath] string filePath = null);
        public abstract void RecordCheckSkippedNewerVersionFound([CallerFilePath] string filePath = null);
    }
}
