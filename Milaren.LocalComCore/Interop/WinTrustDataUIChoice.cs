/*
 * Chooses which WinTrust dialogs may appear, numbered from one; None suppresses all of them.
 */
namespace Milaren.LocalComCore.Interop {
  internal enum WinTrustDataUIChoice : uint {
    All = 1,
    None,
    NoBad,
    NoGood
  }
}
