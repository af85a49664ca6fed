/*
 * Selects which kind of subject a WinVerifyTrust request describes, numbered from one.
 */
namespace Milaren.LocalComCore.Interop {
  internal enum WinTrustDataChoice : uint {
    File = 1,
    Catalog,
    Blob,
    Signer,
    Certificate
  }
}
