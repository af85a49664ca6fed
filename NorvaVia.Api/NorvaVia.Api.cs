/*
 * Defines the contract between the editing helper and the file-sharing service. A factory builds a
 * facade tied to one file ID. Each facade operation reports its outcome as a value from its own
 * result enum, and returns any file or user details through out parameters. Two exception types
 * are also declared: one for an invalid facade state and one for client service errors.
 */
namespace NorvaVia.Api
{
  using Milaren.FileSharing;
  using Milaren.Utilities.IO;
  using Newtonsoft.Json.Linq;
  using System;

  /// <summary>
  /// Exception type for a facade in an unusable state; the serialization constructor follows the
  /// standard .NET pattern so the exception can be serialized.
  /// </summary>
  public class ApiFacadeInvalidStateException : Exception
  {
    public ApiFacadeInvalidStateException()
      : base()
    {
    }

    public ApiFacadeInvalidStateException(string message)
      : base(message)
    {
    }

    public ApiFacadeInvalidStateException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    public ApiFacadeInvalidStateException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
    }
  }

  /// <summary>
  /// Exception type for errors raised by the client service, separate from the result-code enums.
  /// </summary>
  public class MilarenClientServiceException : Exception
  {
    public MilarenClientServiceException()
      : base()
    {
    }

    public MilarenClientServiceException(string message)
      : base(message)
    {
    }

    public MilarenClientServiceException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    public MilarenClientServiceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
    }
  }

  /// <summary>
  /// Names such as OK, Unauthorized and Trashed repeat across the result enums, but each enum is
  /// its own type with its own ordering, so values must be matched by name, not cast between enums.
  /// </summary>
  public enum DownloadResult
  {
    OK,
    NotFound,
    Forbidden,
    Unauthorized,
    FileLocked,
    InsufficientPermissions,
    Trashed
  }

  public interface IApiFacade
  {
    /// <summary>
    /// These settable properties let a shared link and access code be supplied or replaced after
    /// the facade is created.
    /// </summary>
    NewCopyResult NewCopy(FileSession fileSession, IMilarenV2 milarenV2, string filePath, string fileName, string folderID, IMilarenProgress<int> progress, string sha1, out MilarenFile file);
    DownloadResult Download(FileSession fileSession, IMilarenV2 milarenV2, string filePath, string fileName, IMilarenProgress<int> progress, string versionId);
    UploadNewVersionResult UploadNewVersion(FileSession fileSession, IMilarenV2 milarenV2, string filePath, IMilarenProgress<int> progress, string sha1, out MilarenFile file);
  }

  public interface IFileSessionFactory
  {
    /// <summary>
    /// One overload takes its settings as a JSON object. The other takes an IIOManagerFactory plus
    /// an optional shared link and access code, which default to null.
    /// </summary>
    FileSession GetServiceInstance(string fileId, JObject parameters, string uniqueFileId);
    FileSession GetServiceInstance(string fileID, string uniqueId, IIOManagerFactory fileIOManagerFactory, string sharedLink = null, string sharedAccessCode = null);
  }

  public enum NewCopyResult
  {
    OK,
    NotFound,
    Forbidden,
    NotEnoughSpace,
    InsufficientPermissions,
    FileNameTooLong,
    FileSizeLimitExceeded,
    Unauthorized,
    Trashed,
    /// <summary>
    /// NewCopy and UploadNewVersion both take a sha1 argument, and both of their result enums
    /// include BadDigest.
    /// </summary>
    BadDigest
  }
  
  public enum UploadNewVersionResult
  {
    OK,
    NotFound,
    Forbidden,
    FileLocked,
    Unauthorized,
    InsufficientPermissions,
    NotEnoughSpace,
    FileSizeLimitExceeded,
    FileNameInUse,
    Trashed,
    BadDigest
  }
}
