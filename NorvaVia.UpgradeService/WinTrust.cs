/*
 * Declares the Windows trust-verification interop: the wintrust.dll entry point WinVerifyTrustEx,
 * its result codes, the flag enums and managed mirrors of the native structures it reads.
 * WinTrustDataWrapper builds the call's input for one file path. It copies a file-info record, an
 * optional strong-signature policy and the signature settings into CoTaskMem blocks, then links
 * their addresses into a WINTRUST_DATA. A caller passes GetWinTrustData() to
 * NativeMethods.WinVerifyTrustEx and can read back what the native side wrote through
 * GetSignatureSettings. The wrapper must be disposed so the unmanaged blocks are freed.
 */
using System;
using System.Runtime.InteropServices;

using IntPtr = System.IntPtr;

namespace NorvaVia.UpgradeService
{
    internal static class WinTrust
    {
        private const string DLL ="wintrust.dll";
        /// <summary>
        /// Native sentinel for an invalid handle: the all-ones pointer value -1.
        /// </summary>
        internal static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Action identifier in the form that the pgActionID parameter of WinVerifyTrustEx takes.
        /// </summary>
        internal static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 =
            new Guid(0xaac56b, 0xcd44, 0x11d0, 0x8c, 0xc2, 0x00, 0xc0, 0x4f, 0xc2, 0x95, 0xee);

        internal const uint CERT_STRONG_SIGN_OID_INFO_CHOICE = 0x2;
        /// <summary>
        /// WSS_VERIFY_SPECIFIC and WSS_GET_SECONDARY_SIG_COUNT are OR-ed together (0x3) as the
        /// default dwFlags of WINTRUST_SIGNATURE_SETTINGS.
        /// </summary>
        internal const uint WSS_VERIFY_SPECIFIC = 0x00000001;
        internal const uint WSS_GET_SECONDARY_SIG_COUNT = 0x00000002;

        /// <summary>
        /// Default pszOID of CERT_STRONG_SIGN_PARA, selected there by dwInfoChoice =
        /// CERT_STRONG_SIGN_OID_INFO_CHOICE.
        /// </summary>
        internal static readonly String OID_CERT_STRONG_SIGN_SHA2 = "1.3.6.1.4.1.311.72.1.1";

        /// <summary>
        /// The enum is uint so HRESULTs such as 0x800B0004 fit without overflow. Any other code the
        /// function returns still arrives as an unnamed value of this type, so a comparison with
        /// ERROR_SUCCESS is the one check that covers every result.
        /// </summary>
        internal enum WinVerifyTrustResult : uint
        {
            ERROR_SUCCESS = 0,
            TRUST_E_PROVIDER_UNKNOWN = 0x800B0001,
            TRUST_E_ACTION_UNKNOWN = 0x800B0002,
            TRUST_E_SUBJECT_FORM_UNKNOWN = 0x800B0003,
            TRUST_E_SUBJECT_NOT_TRUSTED = 0x800B0004,
        }

        //Flags for dwStateAction.
        internal enum WinTrustDataStateAction : uint
        {
            WTD_STATEACTION_IGNORE = 0x00000000,
            WTD_STATEACTION_VERIFY = 0x00000001,
            WTD_STATEACTION_CLOSE = 0x00000002,
            WTD_STATEACTION_AUTO_CACHE = 0x00000003,
            WTD_STATEACTION_AUTO_CACHE_FLUSH = 0x00000004
        }

        //Flags for dwProvFlags.
        [Flags]
        internal enum WinTrustDataProvFlags : uint
        {
            WTD_USE_IE4_TRUST_FLAG = 0x00000001,
            WTD_NO_IE4_CHAIN_FLAG = 0x00000002,
            WTD_NO_POLICY_USAGE_FLAG = 0x00000004,
            WTD_REVOCATION_CHECK_NONE = 0x00000010,
            WTD_REVOCATION_CHECK_END_CERT = 0x00000020,
            WTD_REVOCATION_CHECK_CHAIN = 0x00000040,
            WTD_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT = 0x00000080,
            WTD_SAFER_FLAG = 0x00000100,
            WTD_HASH_ONLY_FLAG = 0x00000200,
            WTD_USE_DEFAULT_OSVER_CHECK = 0x00000400,
            WTD_LIFETIME_SIGNING_FLAG = 0x00000800,
            WTD_CACHE_ONLY_URL_RETRIEVAL = 0x00001000,
            WTD_DISABLE_MD2_MD4 = 0x00002000,
            WTD_MOTW = 0x00004000
        }

        internal enum WinTrustDataRevocationChecks : uint
        {
            WTD_REVOKE_NONE = 0x00000000,
            WTD_REVOKE_WHOLECHAIN = 0x00000001
        }

        //Values for dwUIChoice.
        internal enum WinTrustDataUIChoice : uint
        {
            WTD_UI_ALL = 1,
            WTD_UI_NONE = 2,
            WTD_UI_NOBAD = 3,
            WTD_UI_NOGOOD = 4
        }

        //Values for dwUIContext.
        internal enum WinTrustDataUIContext : uint
        {
            WTD_UICONTEXT_EXECUTE = 0,
            WTD_UICONTEXT_INSTALL = 1
        }

        //Flags for dwUnionChoice.
        internal enum WinTrustDataUnionChoice : uint
        {
            WTD_CHOICE_FILE = 1,
            WTD_CHOICE_CATALOG = 2,
            WTD_CHOICE_BLOB = 3,
            WTD_CHOICE_SIGNER = 4,
            WTD_CHOICE_CERT = 5
        }

        /// <summary>
        /// These are declared as classes with sequential layout, so the marshaler passes them by
        /// reference and the native side receives a pointer. Field order must match the native
        /// structure exactly. Fields left at zero here mean WTD_REVOKE_NONE for fdwRevocationChecks
        /// and WTD_STATEACTION_IGNORE for dwStateAction.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WINTRUST_DATA
        {
            /// <summary>
            /// cbStruct is computed from the marshaled size of the class itself, so adding,
            /// removing or reordering fields changes the size the native side receives.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            internal uint cbStruct = (uint)Marshal.SizeOf(typeof(WinTrust.WINTRUST_DATA));
            internal IntPtr pPolicyCallbackData = IntPtr.Zero;
            internal IntPtr pSIPClientData = IntPtr.Zero;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataUIChoice dwUIChoice = WinTrustDataUIChoice.WTD_UI_NONE;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataRevocationChecks fdwRevocationChecks;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataUnionChoice dwUnionChoice = WinTrustDataUnionChoice.WTD_CHOICE_FILE;
            /// <summary>
            /// WinTrustDataWrapper fills this with its CoTaskMem copy of a WINTRUST_FILE_INFO,
            /// which matches dwUnionChoice WTD_CHOICE_FILE.
            /// </summary>
            internal IntPtr pFile = IntPtr.Zero;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataStateAction dwStateAction;
            internal IntPtr hWVTStateData = IntPtr.Zero;
            internal IntPtr pwszURLReference = IntPtr.Zero;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataProvFlags dwProvFlags = WinTrustDataProvFlags.WTD_SAFER_FLAG;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataUIContext dwUIContext = WinTrustDataUIContext.WTD_UICONTEXT_INSTALL;
            /// <summary>
            /// WinTrustDataWrapper points this at its unmanaged WINTRUST_SIGNATURE_SETTINGS block.
            /// </summary>
            internal IntPtr pSignatureSettings = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WINTRUST_FILE_INFO
        {
            [MarshalAs(UnmanagedType.U4)]
            internal uint cbStruct = (uint)Marshal.SizeOf(typeof(WinTrust.WINTRUST_FILE_INFO));
            /// <summary>
            /// LPWStr makes the marshaler write a native UTF-16 copy of the path when the structure
            /// is copied to unmanaged memory.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pcwszFilePath = String.Empty;
            internal IntPtr hFile = IntPtr.Zero;
            internal IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class CERT_STRONG_SIGN_PARA
        {
            [MarshalAs(UnmanagedType.U4)]
            internal uint cbSize = (uint)Marshal.SizeOf(typeof(WinTrust.CERT_STRONG_SIGN_PARA));
            [MarshalAs(UnmanagedType.U4)]
            internal uint dwInfoChoice = CERT_STRONG_SIGN_OID_INFO_CHOICE;
            /// <summary>
            /// LPStr marshals the OID as an ANSI string, unlike the Unicode file path.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            internal string pszOID = OID_CERT_STRONG_SIGN_SHA2;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WINTRUST_SIGNATURE_SETTINGS
        {
            [MarshalAs(UnmanagedType.U4)]
            internal uint cbStruct = (uint)Marshal.SizeOf(typeof(WinTrust.WINTRUST_SIGNATURE_SETTINGS));
            /// <summary>
            /// dwIndex stays 0, so with WSS_VERIFY_SPECIFIC the signature at index 0 is the one
            /// selected. cSecondarySigs and dwVerifiedSigIndex are outputs, read back through
            /// GetSignatureSettings.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            internal uint dwIndex;
            [MarshalAs(UnmanagedType.U4)]
            internal uint dwFlags = WSS_GET_SECONDARY_SIG_COUNT | WSS_VERIFY_SPECIFIC;
            [MarshalAs(UnmanagedType.U4)]
            internal uint cSecondarySigs;
            [MarshalAs(UnmanagedType.U4)]
            internal uint dwVerifiedSigIndex;
            internal IntPtr pCryptoPolicy = IntPtr.Zero;
        }

        /// <summary>
        /// Owns the three unmanaged blocks for one verification call. The WINTRUST_DATA it hands
        /// out holds raw pointers into those blocks, so it must not be used after Dispose.
        /// </summary>
        internal class WinTrustDataWrapper : IDisposable
        {
            WINTRUST_DATA winTrustData = null;
            IntPtr pFile = IntPtr.Zero;
            IntPtr pCryptoPolicy = IntPtr.Zero;
            IntPtr pSignatureSettings = IntPtr.Zero;

            internal WinTrustDataWrapper(string fileName)
            {
                WINTRUST_FILE_INFO wtfile = new WinTrust.WINTRUST_FILE_INFO();
                wtfile.pcwszFilePath = fileName;
                pFile = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(wtfile, pFile, false);

                Version winver = System.Environment.OSVersion.Version;

                // On OS version 6.1 no strong-signature policy block is allocated and
                // pCryptoPolicy stays zero, so the signature settings carry a null policy; every
                // other version gets the policy block.
                if ((winver.Major == 6 && winver.Minor == 1) == false)
                {
                    CERT_STRONG_SIGN_PARA pCrypPolicy = new WinTrust.CERT_STRONG_SIGN_PARA();
                    pCryptoPolicy = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CERT_STRONG_SIGN_PARA)));
                    Marshal.StructureToPtr(pCrypPolicy, pCryptoPolicy, false);
                }

                WINTRUST_SIGNATURE_SETTINGS signatureSettings = new WinTrust.WINTRUST_SIGNATURE_SETTINGS();
                // The policy pointer must be set before the settings are copied out, because
                // StructureToPtr takes a snapshot and later managed changes never reach the native
                // block.
                signatureSettings.pCryptoPolicy = pCryptoPolicy;
                pSignatureSettings = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WINTRUST_SIGNATURE_SETTINGS)));
                Marshal.StructureToPtr(signatureSettings, pSignatureSettings, false);

                winTrustData = new WinTrust.WINTRUST_DATA();
                winTrustData.pFile = pFile;
                winTrustData.pSignatureSettings = pSignatureSettings;
            }

            /// <summary>
            /// Frees the blocks if the wrapper was never disposed; Dispose(bool) ignores its flag,
            /// so both paths do the same work.
            /// </summary>
            ~WinTrustDataWrapper()
            {
                Dispose(false);
            }

            void IDisposable.Dispose()
            {
                Dispose(true);
            }

            internal void Dispose(bool disposing)
            {
                winTrustData = null;

                // Each pointer is zeroed after freeing, so a second Dispose, or the finalizer
                // running after an explicit Dispose, frees nothing twice.
                if (pFile != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pFile);
                    pFile = IntPtr.Zero;
                }
                if (pCryptoPolicy != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pCryptoPolicy);
                    pCryptoPolicy = IntPtr.Zero;
                }
                if (pSignatureSettings != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pSignatureSettings);
                    pSignatureSettings = IntPtr.Zero;
                }
            }

            internal WINTRUST_DATA GetWinTrustData()
            {
                // Returns the same instance on every call, or null after Dispose.
                return winTrustData;
            }

            internal WINTRUST_SIGNATURE_SETTINGS GetSignatureSettings()
            {
                // Copies the current contents of the unmanaged settings block into a new object.
                // Calling it after WinVerifyTrustEx therefore picks up whatever the native call
                // wrote there. Changes to the returned object are not sent back.
                WINTRUST_SIGNATURE_SETTINGS signatureSettings = new WinTrust.WINTRUST_SIGNATURE_SETTINGS();
                Marshal.PtrToStructure(pSignatureSettings, signatureSettings);
                return signatureSettings;
            }
        }

        internal static class NativeMethods
        {
            /// <summary>
            /// SetLastError lets callers read the Win32 error through Marshal.GetLastWin32Error
            /// after the call. LPStruct marshals the Guid as a pointer to a GUID, and the
            /// WINTRUST_DATA class is passed as a pointer to its marshaled copy.
            /// </summary>
            [DllImport(DLL, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            internal static extern WinVerifyTrustResult WinVerifyTrustEx(
                [In] IntPtr hwnd,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
                [In] WINTRUST_DATA pWinTrustData);
        }
    }
}
