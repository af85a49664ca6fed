/*
 * Kinds of events recorded as metrics, such as server starts, rejected origins and bad requests.
 */
namespace Milaren.LocalComCore.MetricHandlers 
{
  public enum MetricType 
  {
    OpenWithInvalidOrigin,
    ComServerStart,
    UpgradeServiceStarted,
    BadRequest,
    PrivateNetworkValidationRequest
  }
}
