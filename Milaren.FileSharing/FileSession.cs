/*
 * One opened cloud file as the V2 client sees it: its id, the tokens that the auth code of the
 * request gave, its shared link and access code. The file information and current user calls
 * report their outcome as the result values the editing helper switches on. It lives beside
 * IMilarenV2, whose calls take it.
 */
using Milaren.Utilities.IO;
using NorvaVia.Api;
using System.Net;

namespace Milaren.FileSharing
{
    public class FileSession
    {
        private const string Trashed = "trashed";

        private readonly IMilarenV2 milarenV2;
        private readonly IIOManagerFactory fileIOManagerFactory;

        public FileSession(IMilarenV2 milarenV2, string fileId, string uniqueFileId, string sharedLink, IIOManagerFactory fileIOManagerFactory, string sharedAccessCode = null)
        {
            this.milarenV2 = milarenV2;
            this.fileIOManagerFactory = fileIOManagerFactory ?? new IOManagerFactory();
            FileID = fileId;
            UniqueFileId = uniqueFileId;
            SharedLink = sharedLink;
            SharedAccessCode = sharedAccessCode;
        }

        public string FileID { get; private set; }

        public string UniqueFileId { get; set; }

        public string SharedLink { get; set; }

        public string SharedAccessCode { get; set; }

        public IOAuthSession Token { get; private set; }

        /// <summary>
        /// Opens a session for the file with the tokens that the auth code gives.
        /// </summary>
        public static FileSession Create(IMilarenV2 milarenV2, string authCode, string fileId, string uniqueFileId, string sharedLink, string sharedAccessCode = null)
        {
            var fileSession = new FileSession(milarenV2, fileId, uniqueFileId, sharedLink, null, sharedAccessCode);
            fileSession.RefreshTokens(authCode, uniqueFileId);
            return fileSession;
        }

        /// <summary>
        /// Takes the tokens of a new auth code.
        /// </summary>
        public void RefreshTokens(string authCode, string uniqueFileId)
        {
            UniqueFileId = uniqueFileId;
            SetToken(milarenV2.AuthorizeClient(authCode).ResponseObject);
        }

        /// <summary>
        /// Renews the access token with the refresh token.
        /// </summary>
        public void RefreshToken()
        {
            SetToken(milarenV2.RefreshAccessToken(this).ResponseObject);
        }

        public void SetToken(IOAuthSession token)
        {
            Token = token;
        }

        public long GetFileLength(string filePath)
        {
            return fileIOManagerFactory.CreateFileInfo(filePath).Length;
        }

        public GetFileInformationResult GetFileInformation(out MilarenFile file)
        {
            file = null;
            try
            {
                file = milarenV2.GetFileInformation(this).ResponseObject;
                return GetFileInformationResult.OK;
            }
            catch (MilarenException milarenException)
            {
                switch (milarenException.MilarenExceptionObject.Status)
                {
                    case 404:
                        return milarenException.MilarenExceptionObject.Code == Trashed ? GetFileInformationResult.Trashed : GetFileInformationResult.NotFound;
                    case 401:
                        return GetFileInformationResult.Unauthorized;
                }
                throw;
            }
        }

        public GetCurrentUserResult GetCurrentUser(out MilarenUser user)
        {
            user = null;
            try
            {
                user = milarenV2.GetUser(this).ResponseObject;
                return GetCurrentUserResult.OK;
            }
            catch (MilarenException milarenException) when (milarenException.StatusCode == HttpStatusCode.Unauthorized)
            {
                return GetCurrentUserResult.Unauthorized;
            }
        }
    }
}

namespace NorvaVia.Api
{
  public enum GetCurrentUserResult
  {
    OK,
    Unauthorized
  }

  public enum GetFileInformationResult
  {
    OK,
    NotFound,
    Unauthorized,
    Trashed
  }
}
