/*
 * Tells a WinTrust call whether to verify, close or cache verification state; zero means ignore.
 */
namespace Milaren.LocalComCore.Interop {
  internal enum WinTrustDataStateAction : uint {
    Ignore,
    Verify,
    Close,
    AutoCache,
    AutoCacheFlush
  }
}
