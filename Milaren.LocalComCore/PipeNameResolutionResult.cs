/*
 * A resolved pipe name plus an optional session id passed to PipeClient.Connect.
 */
namespace Milaren.LocalComCore {
  public struct PipeNameResolutionResult {
    public string PipeName;
    public int? ExpectedSessionId;
  }
}
