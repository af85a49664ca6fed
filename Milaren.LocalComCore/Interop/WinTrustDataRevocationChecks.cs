/*
 * Chooses whether WinTrust verification checks revocation not at all or across the whole
 * certificate chain.
 */
namespace Milaren.LocalComCore.Interop {
  internal enum WinTrustDataRevocationChecks : uint {
    None,
    WholeChain
  }
}
