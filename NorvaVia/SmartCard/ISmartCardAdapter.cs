using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Solnoto.SmartCard
{
    internal interface ISmartCardAdapter
    {
        string SignHash(string identityID, string hash, string hashAlgorithm);

        Dictionary<string, Identity> ListIdentities();

        Algorithm[] SupportedAlgorithms();
    }

    /// <summary>
    /// Match this enum with the native one in
    /// native_smart_card_communicator_wrapper.h
    /// </summary>
    public enum NativeResult
    {
        Success = 0,
        UnknownError,
        UserCanceled,
        MemoryAllocationError,
        IdentityNotFound,
        KeyNotFound,
        AlgorithmNotSupported,
        InvalidHash,
        ParsingError,
        UnknownCommand,
        InvalidParameter
    }

    /// <summary>
    /// Native struct of the Identity model
    /// </summary>
    public struct NativeIdentity
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Key;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
    }

    /// <summary>
    /// Native struct of the Algorithm model
    /// </summary>
    public struct NativeAlgorithm
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string HashAlgorithm;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string EncryptionAlgorithm;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string OID;
    }

    /// <summary>
    /// Match this enum with the native one in
    /// native_smart_card_communicator_wrapper.h
    /// </summary>
    public enum NativeMetricEventType
    {
        AvailableReaders = 0,
        UnexpectedException = 1
    }

    /// <summary>
    /// Native struct of the Metric model
    /// </summary>
    public struct NativeMetric
    {
        [MarshalAs(UnmanagedType.U4)]
        public NativeMetricEventType EventType;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string                Result;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string                ResultDetails;
    }
}
