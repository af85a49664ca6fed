/*
 * Tells WinTrust whether the verified subject is being executed or installed.
 */
namespace Milaren.LocalComCore.Interop {
  internal enum WinTrustDataUIContext : uint {
    Execute,
    Install
  }
}
