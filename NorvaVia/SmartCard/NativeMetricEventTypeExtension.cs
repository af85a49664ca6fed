/*
 * Translates native smart card metric event kinds into the metrics reporter's event types.
 */
using Milaren.Metrics.Reporter;

namespace Solnoto.SmartCard
{
    public static class NativeMetricEventTypeExtension
    {
        public static MetricsConfig.EventTypes ConvertToMetricsConfigEventTypes(this NativeMetricEventType nativeMetricEventType)
        {
            switch (nativeMetricEventType)
            {
                case NativeMetricEventType.AvailableReaders:
                    return MetricsConfig.EventTypes.SmartCardAvailableReaders;
                case NativeMetricEventType.UnexpectedException:
                    return MetricsConfig.EventTypes.SmartCardUnexpectedException;
                // Any value other than the two listed ones falls back to
                // ClientAgentBeginEditSessionSuccess rather than throwing.
                default:
                    return MetricsConfig.EventTypes.ClientAgentBeginEditSessionSuccess;
            }
        }
    }
}
