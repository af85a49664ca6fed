/*
 * Uploads local files to a cloud storage service, as a numbered copy or as a new version of an
 * existing file, and downloads them, turning the service's error replies into result enums.
 * NewCopy asks PreflightNewCopy for a free "name (n).ext" in the target folder, then uploads under
 * that name. If the upload still hits a name conflict, it loops back to the preflight with a
 * higher number. UploadNewVersion runs a preflight and then an upload, and sends errors from both
 * steps through HandleMilarenExceptionOnUpload so they map the same way. Every call blocks on its task
 * with no cancellation, and all state arrives through parameters and out values, so the single
 * shared instance keeps nothing between calls.
 */
using Milaren.FileSharing;
using Milaren.FileSharing.Providers.V2;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Threading;
using Solnoto;

namespace NorvaVia.Api.V2
{
	/// <summary>
	/// The upload error codes:
	/// "error":
	/// -"status": 404
	///  -"code": "not_found"
	///   "message": "Not Found",
	///   "help_url": "http://developers.milaren.com/docs/#errors",
	///   "request_id": "7324d3aa8a5174f75bbd126f474d20e2"
	///
	///  -"status": 409
	///   "code": "item_name_in_use"
	///   "message": "item_name_in_use",
	///   "help_url": "http://developers.milaren.com/docs/#errors/error-code-item-name-in-use",
	///   "request_id": "5434284c2ab03764d6eb851331090d88",
	///   "context_info":
	///   - "conflicts":
	///     -"type": "folder"
	///      "id": "3570927883"
	///      "sequence_id": "2"
	///      "etag": "2"
	///      "name": "155104693"
	///
	///  -"status": 401
	///   "code": "wrong_auth_token"
	///   "help_url": "http://developers.milaren.com/docs/#errors/401-unauthorized"
	///
	///  -"status": 403
	///   "code": "access_denied_insufficient_permissions"
	///   "message": "Access denied - insufficient permissions"
	///   "help_url": "http://developers.milaren.com/docs/#errors/403-forbidden"
	///   "request_id": "4822c6594876fbcfd30f3f7ed3cfe311"
	///
	///  -"status": 400
	///   "code": "item_name_too_long"
	///   "message": "Item name too long"
	///   "help_url": "http://developers.milaren.com/docs/#errors/400-bad-request"
	///   "context_info":
	///     "max_length": 255
	///     "min_length": 1
	///
	///  -"status": 403
	///   "code": "storage_limit_exceeded"
	///   "message": "Account is out of storage space"
	///   "help_url": "http://developers.milaren.com/docs/#errors/403-forbidden"
	///
	///  -"status": 403
	///   "code": "file_size_limit_exceeded"
	///   "message": "File size limit exceeded (100 MB)"
	///   "help_url": "http://developers.milaren.com/docs/#errors/403-forbidden"
	///
	///  -"status": 400
	///   "code": "bad_digest"
	///   "message": "Sha1 mismatch"
	///   "help_url": "http://developers.milaren.com/docs/#errors/400-bad-request"
	///
	/// </summary>
	public class V2Api : IApiFacade
	{
		#region members

		/// <summary>
		/// Created once when the type initializes; GetInstance hands out this same object every
		/// time.
		/// </summary>
		private static readonly V2Api Instance = new V2Api();
		/// <summary>
		/// These are compared by exact string equality with MilarenExceptionObject.Code, so each must
		/// match the service's error code character for character.
		/// </summary>
		private const string AccessDeniedInsufficientPermissions = "access_denied_insufficient_permissions";
		private const string AccessDeniedItemLocked = "access_denied_item_locked";
		private const string FileSizeLimitExceeded = "file_size_limit_exceeded";
		private const string ItemNameInUse = "item_name_in_use";
		private const string ItemNameTooLong = "item_name_too_long";
		private const string StorageLimitExceeded = "storage_limit_exceeded";
		private const string Trashed = "trashed";
		private const string WrongAuthToken = "wrong_auth_token";
		private const string BadDigest = "bad_digest";

		#endregion

		/// <summary>
		/// Being private, this keeps other code from making further instances, so GetInstance is
		/// the only way to obtain one.
		/// </summary>
		private V2Api()
		{
		}

		public static V2Api GetInstance()
		{
			return Instance;
		}

        /// <summary>
        /// Returns Success only after an upload finishes, with file set to the service's record of
        /// the new item; every other outcome is either a result code or a thrown
        /// MilarenClientServiceException.
        /// </summary>
        public NewCopyResult NewCopy(FileSession fileSession, IMilarenV2 milarenV2, string filePath, string fileName, string folderID, IMilarenProgress<int> progress, string sha1, out MilarenFile file)
        {
            // No token can cancel the upload, and the Wait below blocks the calling thread until
            // the upload ends.
            var cancellationToken = CancellationToken.None;
            // Set first so the out value is defined on every early return; it gets a real value
            // only when the upload succeeds.
            file = null;

            // Only the Id is filled in, because UploadFile takes a folder object rather than a
            // folder id.
            var folder = new MilarenFolder()
            {
                Id = folderID,
            };

            // Read once and reused for every preflight across retries, since the local file does
            // not change between passes.
            var length = fileSession.GetFileLength(filePath);
            // Starting at 1 makes the first name tried "name (1).ext", never the bare original
            // name.
            var copyIndex = 1;
            var retryWithNewFileName = false;

            do
            {
                // Cleared on every pass so that only a fresh name conflict from the upload starts
                // another loop.
                retryWithNewFileName = false;

                string newFileName = null;
                MilarenPreflight preflightCheck;
                try
                {
                    // The index PreflightNewCopy settles on is not passed back. Suppose it tries
                    // (1), finds it taken, and returns "Report (2).docx", and the upload then
                    // conflicts: copyIndex becomes 2, so the next search starts again at (2).
                    newFileName = PreflightNewCopy(fileSession, milarenV2, folder.Id, fileName, length, copyIndex, out preflightCheck);
                }
                catch (MilarenException milarenException)
                {
                    // Errors that reach here from the preflight are anything except a 409 name
                    // conflict, which PreflightNewCopy absorbs itself. For a 403, three known
                    // codes get their own results and any other 403 code gives Forbidden.
                    if (milarenException.MilarenExceptionObject.Status == 403)
                    {
                        if (milarenException.MilarenExceptionObject.Code == AccessDeniedInsufficientPermissions)
                        {
                            return NewCopyResult.InsufficientPermissions;
                        }
                        if (milarenException.MilarenExceptionObject.Code == StorageLimitExceeded)
                        {
                            return NewCopyResult.NotEnoughSpace;
                        }
                        if (milarenException.MilarenExceptionObject.Code == FileSizeLimitExceeded)
                        {
                            return NewCopyResult.FileSizeLimitExceeded;
                        }
                        else
                        {
                            return NewCopyResult.Forbidden;
                        }
                    }

                    // Any 404 whose code is not "trashed" counts as a missing file or folder.
                    if (milarenException.MilarenExceptionObject.Status == 404)
                    {
                        if (milarenException.MilarenExceptionObject.Code == Trashed)
                        {
                            return NewCopyResult.Trashed;
                        }
                        else
                        {
                            return NewCopyResult.NotFound;
                        }
                    }

                    // Only the name-too-long code becomes a result; every other 400 is wrapped and
                    // thrown to the caller.
                    if (milarenException.MilarenExceptionObject.Status == 400)
                    {
                        if (milarenException.MilarenExceptionObject.Code == ItemNameTooLong)
                        {
                            return NewCopyResult.FileNameTooLong;
                        }
                        else
                        {
                            throw new MilarenClientServiceException(milarenException.Message, milarenException);
                        }
                    }

                    // Any 401 maps to Unauthorized whatever its code, and that includes the 401
                    // that PreflightNewCopy builds itself when the preflight response is
                    // Unauthorized. Other statuses are wrapped and thrown.
                    if (milarenException.MilarenExceptionObject.Status == 401)
                    {
                        return NewCopyResult.Unauthorized;
                    }
                    else
                    {
                        throw new MilarenClientServiceException(milarenException.Message, milarenException);
                    }
                }

                // The preflightCheck from the preflight that approved newFileName goes with the
                // upload, and so does sha1.
                var task = milarenV2.UploadFile(fileSession, filePath, newFileName, folder, cancellationToken, progress, preflightCheck, sha1);

                try
                {
                    // Wait reports a failed task as an AggregateException, so the catch below
                    // inspects its InnerException.
                    task.Wait();
                    file = task.Result.ResponseObject;
                }
                catch (AggregateException aggregateException)
                {
                    if (aggregateException.InnerException is MilarenException)
                    {
                        var e = (MilarenException)aggregateException.InnerException;

                        // The name was free at preflight but taken by the time the upload
                        // finished. The status is not checked here; the code alone sends the loop
                        // back to a new preflight with the next index.
                        if (e.MilarenExceptionObject.Code == ItemNameInUse)
                        {
                            copyIndex++;
                            retryWithNewFileName = true;
                        }
                        else
                        {
                            // Upload errors map a little differently from preflight errors. A 403
                            // has no file-size branch, so that code gives Forbidden. A 400
                            // maps bad_digest, not the name-too-long code. A 401 is wrapped and
                            // thrown rather than returned.
                            if (e.MilarenExceptionObject.Status == 403)
                            {
                                if (e.MilarenExceptionObject.Code == AccessDeniedInsufficientPermissions)
                                {
                                    return NewCopyResult.InsufficientPermissions;
                                }
                                if (e.MilarenExceptionObject.Code == StorageLimitExceeded)
                                {
                                    return NewCopyResult.NotEnoughSpace;
                                }
                                else
                                {
                                    return NewCopyResult.Forbidden;
                                }
                            }

                            if (e.MilarenExceptionObject.Status == 404)
                            {
                                if (e.MilarenExceptionObject.Code == Trashed)
                                {
                                    return NewCopyResult.Trashed;
                                }
                                else
                                {
                                    return NewCopyResult.NotFound;
                                }
                            }

                            // bad_digest means the service's check of the sha1 value supplied for
                            // the upload failed.
                            if (e.MilarenExceptionObject.Status == 400)
                            {
                                if (e.MilarenExceptionObject.Code == BadDigest)
                                {
                                    return NewCopyResult.BadDigest;
                                }

                                throw new MilarenClientServiceException(aggregateException.InnerException.Message, aggregateException.InnerException);
                            }
                            else
                            {
                                throw new MilarenClientServiceException(aggregateException.InnerException.Message, aggregateException.InnerException);
                            }
                        }
                    }
                    else
                    {
                        // Failures that are not MilarenException, such as I/O or network faults, are
                        // wrapped without being mapped.
                        throw new MilarenClientServiceException(aggregateException.InnerException.Message, aggregateException.InnerException);
                    }
                }
            } while (retryWithNewFileName);

            // Reached only after a successful upload, so every failure path above leaves the
            // session's token as it was.
            fileSession.SetToken(null);

            return NewCopyResult.OK;
        }

        /// <summary>
        /// Downloads the given version to filePath joined with fileName. Missing, trashed, denied
        /// and unauthorized replies become DownloadResult values; any other failure is logged and
        /// thrown.
        /// </summary>
        public DownloadResult Download(FileSession fileSession, IMilarenV2 milarenV2, string filePath, string fileName, IMilarenProgress<int> progress, string versionId)
        {
            var cancellationToken = CancellationToken.None;
            // Path.Combine returns fileName alone when fileName is itself a rooted path.
            var fullPath = System.IO.Path.Combine(filePath, fileName);
            var task = milarenV2.DownloadFile(fileSession, fullPath, cancellationToken, progress, versionId);

            try
            {
                task.Wait();
            }
            catch (AggregateException aggregateException)
            {
                // Only WebException faults are mapped; any other fault falls through to the
                // logging and throw below.
                if (aggregateException.InnerException is WebException)
                {
                    var webException = aggregateException.InnerException as WebException;

                    // This holds the text of the error body. It stays empty
                    // when there is no response or the body cannot be read.
                    var errorBody = string.Empty;

                    if (webException.Response != null)
                    {
                        try
                        {
                            using (var readStream = new StreamReader(webException.Response.GetResponseStream()))
                            {
                                // Disposing the reader also closes the response stream.
                                errorBody = readStream.ReadToEnd();
                            }
                        }
                        catch (NotSupportedException)
                        {
                            // A response whose stream cannot be read is treated like one with no
                            // body.
                            errorBody = string.Empty;
                        }
                    }

                    // The body may be empty or not the expected JSON, so milarenExceptionObject can be
                    // null, and each use below checks it first.
                    var milarenExceptionObject = JsonConvert.DeserializeObject<MilarenExceptionObject>(errorBody);
                    // The cast gives null when the exception carries no response, and the mapping
                    // is then skipped.
                    var httpWebResponse = (HttpWebResponse)webException.Response;

                    if (httpWebResponse != null)
                    {
                        // Only 404, 403 and 401 become results; any other status leaves the switch
                        // and goes to the log and throw below.
                        switch (httpWebResponse.StatusCode)
                        {
                            // Without a parsed body a 404 cannot be told apart as trashed, so it
                            // is reported as not found.
                            case HttpStatusCode.NotFound:
                                if (milarenExceptionObject != null && milarenExceptionObject.Code == Trashed)
                                {
                                    return DownloadResult.Trashed;
                                }
                                else
                                {
                                    return DownloadResult.NotFound;
                                }
                            // A 403 with the locked or permissions code gets its own result. Any
                            // other code, or a body that would not parse, gives the general
                            // Forbidden.
                            case HttpStatusCode.Forbidden:
                                if (milarenExceptionObject != null)
                                {
                                    if (milarenExceptionObject.Code == AccessDeniedItemLocked)
                                    {
                                        return DownloadResult.FileLocked;
                                    }
                                    if (milarenExceptionObject.Code == AccessDeniedInsufficientPermissions)
                                    {
                                        return DownloadResult.InsufficientPermissions;
                                    }
                                }

                                return DownloadResult.Forbidden;
                            // The body is not looked at; the status alone is enough.
                            case HttpStatusCode.Unauthorized:
                                return DownloadResult.Unauthorized;
                        }
                    }
                }

                // Logged at error level before throwing, so unmapped download failures are
                // recorded even when the caller handles the exception.
                Logging.LogException(aggregateException.InnerException, Logging.GetModuleAndMethodName(), Logging.LogLevel.ERROR, debugCheck: false);
                throw aggregateException.InnerException.InnerException ?? aggregateException.InnerException;
            }

            return DownloadResult.OK;
        }

        /// <summary>
        /// Replaces the content of the file named by the session with a new version. A preflight
        /// runs first, then the upload, and file is set only on Success.
        /// </summary>
        public UploadNewVersionResult UploadNewVersion(FileSession fileSession, IMilarenV2 milarenV2, string filePath, IMilarenProgress<int> progress, string sha1, out MilarenFile file)
        {
            var cancellationToken = CancellationToken.None;
            file = null;

            var length = fileSession.GetFileLength(filePath);
            IMilarenResponse<bool> success;
            MilarenPreflight preflightCheck;

            try
            {
                // Solnoto.Logging records the file id before each network step, so a failure can be
                // traced to the preflight or to the upload.
                Solnoto.Logging.Log("Preflight for file id: " + fileSession.FileID);
                // A preflight can fail in two ways: by throwing a MilarenException, which is mapped
                // below, or by returning a response that reports failure, which is checked next.
                success = milarenV2.PreFlightNewVersion(fileSession, length, out preflightCheck);
            }
            catch (MilarenException milarenException)
            {
                return this.HandleMilarenExceptionOnUpload(milarenException);
            }

            // An Unauthorized response is reported without any exception. A null or otherwise
            // unsuccessful response falls to Forbidden.
            if ((success != null) && (success.StatusCode == System.Net.HttpStatusCode.Unauthorized))
            {
                return UploadNewVersionResult.Unauthorized;
            }
            else if ((success != null) && success.Success)
            {
                Solnoto.Logging.Log("Uploading file id: " + fileSession.FileID);
                // The preflightCheck obtained just above goes with the upload, so the upload
                // follows the preflight that approved it.
                var task = milarenV2.UploadNewVersion(fileSession, filePath, string.Empty, cancellationToken, progress, preflightCheck, sha1);

                try
                {
                    task.Wait();
                }
                catch (AggregateException aggregateException)
                {
                    if (aggregateException.InnerException is MilarenException)
                    {
                        // Upload failures go through the same mapper as preflight failures, so
                        // both steps give identical results for the same error code.
                        return this.HandleMilarenExceptionOnUpload(aggregateException.InnerException as MilarenException);
                    }
                    else
                    {
                        throw aggregateException.InnerException;
                    }
                }

                // Read only after Wait has completed without a fault, so Result neither blocks nor
                // throws here.
                file = task.Result.ResponseObject;
                return UploadNewVersionResult.OK;
            }
            else
            {
                return UploadNewVersionResult.Forbidden;
            }
        }

        /// <summary>
        /// This method separates a file name and its extension
        /// </summary>
        /// <param name="fileName">File name to be separated</param>
        /// <param name="fileNameWithoutExtension">File name without extension</param>
        /// <param name="extensionWithDot">File extension (with dot)</param>
        private static void GetFileNameAndExtension(string fileName, out string fileNameWithoutExtension, out string extensionWithDot)
        {
            // Defaults cover a name with no dot: the whole name is kept and the extension is
            // empty, so "README" stays "README" with "".
            fileNameWithoutExtension = fileName;
            extensionWithDot = String.Empty;

            // The last dot splits the name, so "Report.final.docx" gives "Report.final" and
            // ".docx", and ".profile" gives "" and ".profile".
            var dotIndex = fileName.LastIndexOf('.');

            if (dotIndex != -1)
            {
                extensionWithDot = fileName.Substring(dotIndex);
                fileNameWithoutExtension = fileName.Substring(0, dotIndex);
            }
        }

        /// <summary>
        /// Maps an upload-stage error to a result, checking 404, then 403, 401 and 400 in that
        /// order. An error with no parsed object, a 400 other than bad_digest, and any other status
        /// such as 409 are all wrapped and thrown.
        /// </summary>
        private UploadNewVersionResult HandleMilarenExceptionOnUpload(MilarenException milarenException)
        {
            if (milarenException.MilarenExceptionObject == null)
            {
                throw new MilarenClientServiceException("Error while uploading a file.", milarenException);
            }

            if (milarenException.MilarenExceptionObject.Status == 404)
            {
                if (milarenException.MilarenExceptionObject.Code == Trashed)
                {
                    return UploadNewVersionResult.Trashed;
                }
                return UploadNewVersionResult.NotFound;
            }

            if (milarenException.MilarenExceptionObject.Status == 403)
            {
                if (milarenException.MilarenExceptionObject.Code == AccessDeniedItemLocked)
                {
                    return UploadNewVersionResult.FileLocked;
                }
                if (milarenException.MilarenExceptionObject.Code == AccessDeniedInsufficientPermissions)
                {
                    return UploadNewVersionResult.InsufficientPermissions;
                }
                if (milarenException.MilarenExceptionObject.Code == StorageLimitExceeded)
                {
                    return UploadNewVersionResult.NotEnoughSpace;
                }
                if (milarenException.MilarenExceptionObject.Code == FileSizeLimitExceeded)
                {
                    return UploadNewVersionResult.FileSizeLimitExceeded;
                }
                return UploadNewVersionResult.Forbidden;
            }

            if (milarenException.MilarenExceptionObject.Status == 401)
            {
                return UploadNewVersionResult.Unauthorized;
            }

            if (milarenException.MilarenExceptionObject.Status == 400)
            {
                if (milarenException.MilarenExceptionObject.Code == BadDigest)
                {
                    return UploadNewVersionResult.BadDigest;
                }
            }

            throw new MilarenClientServiceException("Error while uploading a file.", milarenException);
        }

        /// <summary>
        /// Tries "name (startIndex).ext", "name (startIndex+1).ext" and so on in the destination
        /// folder until a preflight succeeds, then returns that name. preflightResult holds the
        /// check from the successful call.
        /// </summary>
        private string PreflightNewCopy(FileSession fileSession, IMilarenV2 milarenV2, string destination, string fileName, long length, int startIndex, out MilarenPreflight preflightResult)
        {
            // Set before the loop so the out value is defined even if the first preflight throws.
            preflightResult = null;
            var newFileName = "";
            IMilarenResponse<bool> success = null;

            string fileNameWithoutExtension;
            string extension;
            // Splitting first puts the copy number before the extension and not after it.
            GetFileNameAndExtension(fileName, out fileNameWithoutExtension, out extension);

            do
            {
                // For fileName "Report.docx" and startIndex 3 this gives "Report (3).docx".
                newFileName = string.Format("{0} ({1}){2}", fileNameWithoutExtension, startIndex, extension);

                try
                {
                    success = milarenV2.PreFlightNewFile(fileSession, newFileName, destination, length, out preflightResult);
                }
                catch (MilarenException milarenException)
                {
                    // A name conflict only moves on to the next number. Every other error is
                    // rethrown with its stack intact, for NewCopy's catch to map.
                    if (milarenException.MilarenExceptionObject.Status == 409 && milarenException.MilarenExceptionObject.Code == ItemNameInUse)
                    {
                        startIndex++;
                    }
                    else
                    {
                        throw;
                    }
                }

                // An Unauthorized response becomes a MilarenException with status 401, so NewCopy's
                // catch returns Unauthorized; any other unsuccessful response becomes one with its
                // own status, for NewCopy's catch to map. After a caught conflict, success is still
                // null, so the loop runs again.
                if ((success != null) && (success.StatusCode == System.Net.HttpStatusCode.Unauthorized))
                {
                    throw new MilarenException(JsonConvert.SerializeObject(
                        new MilarenExceptionObject()
                        {
                            Code = WrongAuthToken,
                            Status = 401,
                            Type = "error"
                        }), System.Net.HttpStatusCode.Unauthorized);
                }
                else if ((success != null) && !success.Success)
                {
                    throw new MilarenException(JsonConvert.SerializeObject(
                        new MilarenExceptionObject()
                        {
                            Status = (int)success.StatusCode,
                            Type = "error"
                        }), success.StatusCode);
                }
            } while ((success == null) || (!success.Success));

            // Only reached once a preflight has reported Success for this exact name.
            return newFileName;
        }
    }
}
