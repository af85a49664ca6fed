using Milaren.Utilities;

namespace Milaren.Metrics.Reporter
{
    public static class MetricsConfig
    {
        /// <summary>
        /// The event types the metrics report (their names are sent as "event_type").
        /// </summary>
        public enum EventTypes
        {
            EventSentFromClient,
            ClientAgentBeginEditSessionSuccess,
            DeviceIdChanged,
            DeviceIdGeneratorError,
            NewDeviceIdCreated,
            CheckSkippedNewerVersionFound,
            SmartCardAvailableReaders,
            SmartCardUnexpectedException,
            SmartCardIdentitiesList,
            SmartCardIdentitySignature,
            SmartCardSupportedAlgorithms
        }

        /// <summary>
        /// The metrics ingestion endpoint; the registry value Constants.MetricsEndpointRegistryKey points it elsewhere.
        /// </summary>
        public static string GetMetricsEndpoint()
        {
            return Constants.MetricsEndpoint;
        }
    }
}
