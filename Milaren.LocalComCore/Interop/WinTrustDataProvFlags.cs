/*
 * Bit flags that control how a WinTrust verification runs, including how far revocation is checked
 * and whether only the hash is checked.
 */
using System;

namespace Milaren.LocalComCore.Interop {
  /// <summary>
  /// Each member is a single bit, so values combine with bitwise OR.
  /// </summary>
  [Flags]
  internal enum WinTrustDataProvFlags : uint {
    UseIe4TrustFlag = 1,
    NoIe4ChainFlag = 2,
    NoPolicyUsageFlag = 4,
    RevocationCheckNone = 16,
    RevocationCheckEndCert = 32,
    RevocationCheckChain = 64,
    RevocationCheckChainExcludeRoot = 128,
    SaferFlag = 256,
    HashOnlyFlag = 512,
    UseDefaultOsverCheck = 1024,
    LifetimeSigningFlag = 2048,
    CacheOnlyUrlRetrieval = 4096,
    DisableMD2andMD4 = 8192
  }
}
