/*
 * The cloud API's items as the client reads them (files, folders, users, locks, versions), the
 * response and progress contracts of the V2 client, and the API's error object with its exception.
 * Types that the interfaces here only name carry no members.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace Milaren.FileSharing
{
    public class MilarenResource
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    public class MilarenFile : MilarenResource
    {
        [JsonProperty(PropertyName = "sha1")]
        public string Sha1 { get; set; }

        [JsonProperty(PropertyName = "file_version")]
        public MilarenFileVersion FileVersion { get; set; }

        [JsonProperty(PropertyName = "parent")]
        public MilarenFolder Parent { get; set; }

        [JsonProperty(PropertyName = "lock")]
        public MilarenLock Lock { get; set; }
    }

    public class MilarenFolder : MilarenResource
    {
    }

    public class MilarenFileVersion
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
    }

    public class MilarenLock
    {
        [JsonProperty(PropertyName = "created_by")]
        public MilarenUser CreatedBy { get; set; }

        [JsonProperty(PropertyName = "is_download_prevented")]
        public bool IsDownloadPrevented { get; set; }
    }

    public class MilarenUser
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "enterprise")]
        public MilarenEnterprise Enterprise { get; set; }
    }

    public class MilarenEnterprise
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
    }

    public class MilarenCollection<T>
    {
    }

    public class Recent
    {
    }

    public class EventOptions
    {
    }

    public class MilarenSharedLink
    {
    }

    public class MilarenSharedLinkRequest
    {
    }

    public class MilarenPermission
    {
    }

    public enum MilarenSharedLinkAccessType
    {
    }

    public interface IMilarenResponse<T>
    {
        bool Success { get; }

        HttpStatusCode StatusCode { get; }

        T ResponseObject { get; }
    }

    public interface IMilarenProgress<T>
    {
        void Report(T value);
    }

    /// <summary>
    /// The error body the API sends with a failed request.
    /// </summary>
    public class MilarenExceptionObject
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
    }

    /// <summary>
    /// A failed API request: the error body and the HTTP status. A body that is not the API's
    /// error object (an OAuth error, an empty body) still gives an error object with the status.
    /// </summary>
    public class MilarenException : Exception
    {
        public MilarenException(string error, HttpStatusCode statusCode)
            : base(error)
        {
            StatusCode = statusCode;
            try
            {
                MilarenExceptionObject = JsonConvert.DeserializeObject<MilarenExceptionObject>(error);
            }
            catch (JsonException)
            {
            }

            if (MilarenExceptionObject == null)
            {
                MilarenExceptionObject = new MilarenExceptionObject() { Type = "error" };
            }

            if (MilarenExceptionObject.Status == 0)
            {
                MilarenExceptionObject.Status = (int)statusCode;
            }
        }

        public HttpStatusCode StatusCode { get; private set; }

        public MilarenExceptionObject MilarenExceptionObject { get; private set; }
    }
}
