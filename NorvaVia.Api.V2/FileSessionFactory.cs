/*
 * Hands out one API object per file ID. The client settings are built once in the constructor, so
 * every API this factory creates shares them, including the cloud choice. Both overloads fill the
 * same cache: one builds an API without an auth code, and the other builds it from
 * protocol-handler parameters. A second dictionary keeps the last auth code seen for each file,
 * which decides whether a cached API refreshes its tokens.
 */
using System.Collections.Generic;

using NorvaVia.Abstractions;
using Milaren.FileSharing;
using Milaren.FileSharing.Providers.V2;
using Milaren.Utilities.Configuration;
using Milaren.Utilities.IO;

using Newtonsoft.Json.Linq;

namespace NorvaVia.Api.V2
{
    public class FileSessionFactory :
        IFileSessionFactory
    {
        private readonly IMilarenV2Factory milarenV2Factory;
        private readonly V2ClientInfo clientInfo;
        private readonly Dictionary<string, FileSession> cache = new Dictionary<string, FileSession>();

        /// <summary>
        /// Always written together with cache, so every cached file ID also has an entry here,
        /// which the lookup in the second overload relies on.
        /// </summary>
        private readonly Dictionary<string, string> lastUsedAuthCodes = new Dictionary<string, string>();

        public FileSessionFactory(INorvaViaEnvironment environment, IConfigurationManagerWrapper configurationManagerWrapper, IRestClientFactory restClientFactory, IClientInfoFactory clientFactory)
        {
            this.milarenV2Factory = new MilarenV2Factory(restClientFactory, environment);
            this.clientInfo = clientFactory.Create(environment, configurationManagerWrapper);
        }

        /// <summary>
        /// Returns an API object, or creates one if one has not been created for this file / application yet.
        /// 
        /// Creates a API object with the given FileId and the given authenticationCode. This is used to open a file
        /// that is already in Milaren and create the API object.
        /// 
        /// Makes sure to set the authenticationCode to an empty string so that any future calls will not attempt to 
        /// refresh the set of tokens.
        /// </summary>
        /// <param name="uniqueId">Unique id</param>
        /// <param name="fileId">File's Milaren ID</param>
        /// <param name="fileIOManagerFactory">Factory of IO manager factories for a legacy file result</param>
        /// <param name="sharedLink">File's shared link, if available</param>
        /// <returns>File's API facade instance</returns>
        public virtual FileSession GetServiceInstance(string fileId, string uniqueId, IIOManagerFactory fileIOManagerFactory, string sharedLink = null, string sharedAccessCode = null)
        {
            // The cache is keyed by file ID alone, and a hit is returned as is: this call's unique
            // ID, IO manager factory and shared link are ignored.
            if (this.cache.ContainsKey(fileId))
            {
                return this.cache[fileId];
            }

            FileSession api = new FileSession(this.milarenV2Factory.Create(clientInfo, true), fileId, uniqueId, sharedLink, fileIOManagerFactory, sharedAccessCode);
            this.cache[fileId] = api;
            // An empty code means a later parameter-based call with any non-empty auth code sees a
            // change and refreshes tokens.
            this.lastUsedAuthCodes[fileId] = string.Empty;

            return api;
        }

        /// <summary>
        /// Returns an API object, or creates one if one has not been created for this file / application yet.
        /// 
        /// Creates a API object with the given FileId and the given parameters.
        /// 
        /// If this is not the first time this file has been opened in upload app before, will attempt to refresh the tokens with
        /// the given authenticationCode (refresh token).
        /// </summary>
        /// <param name="fileId">File's Milaren ID</param>
        /// <param name="parameters">Parameters from protocol handler</param>
        /// <param name="uniqueFileId">Unique file id</param>
        /// <returns>File's API facade instance</returns>
        public virtual FileSession GetServiceInstance(string fileId, JObject parameters, string uniqueFileId)
        {
            // The auth_code property must be present. A shared_link that is absent or empty
            // becomes null.
            string authCode = parameters["auth_code"].ToString();
            string sharedLink = string.IsNullOrEmpty(parameters.Value<string>("shared_link")) ? null : parameters["shared_link"].ToString();
            string sharedAccessCode = string.IsNullOrEmpty(parameters.Value<string>("shared_access_code")) ? null : parameters["shared_access_code"].ToString();

            if (cache.ContainsKey(fileId))
            {
                FileSession api = cache[fileId];
                // Example: with stored code A, an incoming A skips the refresh, while an incoming
                // B refreshes with B and stores it, so a repeated B does not refresh again.
                if (lastUsedAuthCodes[fileId] != authCode)
                {
                    api.RefreshTokens(authCode, uniqueFileId);
                }

                lastUsedAuthCodes[fileId] = authCode;
                // Unlike the first overload, a cached API here takes the new unique ID and shared
                // link, even when the shared link is null.
                api.UniqueFileId = uniqueFileId;
                api.SharedLink = sharedLink;
                api.SharedAccessCode = sharedAccessCode;

                return api;
            }

            FileSession newApi = FileSession.Create(this.milarenV2Factory.Create(clientInfo, true), authCode, fileId, uniqueFileId, sharedLink, sharedAccessCode);

            this.cache[fileId] = newApi;
            this.lastUsedAuthCodes[fileId] = authCode;

            return newApi;
        }
    }
}
