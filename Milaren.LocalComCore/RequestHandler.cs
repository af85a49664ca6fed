/*
 * Base class for every request handler. Execute runs each validator in order and then the
 * subclass's ExecuteCore. Because Validate returns nothing, a validator can stop a request only by
 * throwing. A subclass adds checks by overriding Validators, and the Internet Explorer mixed-mode
 * flag set at construction is available to it.
 */
using System.Collections.Generic;
using System.Linq;
using HttpServer;

namespace Milaren.LocalComCore
{
    public abstract class RequestHandler
    {
        public RequestHandler(bool isMixedModeEnableForInternetExplorer)
        {
            this.IsMixedModeEnableForInternetExplorer = isMixedModeEnableForInternetExplorer;
        }

        /// <summary>
        /// Empty ctor can't be used publicly.
        /// </summary>
        private RequestHandler()
        {
        }

        /// <summary>
        /// The default is no validators, so a handler that does not override this runs ExecuteCore
        /// without any checks.
        /// </summary>
        protected virtual IEnumerable<IRequestValidator> Validators => Enumerable.Empty<IRequestValidator>();

        protected bool IsMixedModeEnableForInternetExplorer { get; set; }

        public static string GetApplicationName(IHttpRequest request)
        {
            // The comparison is exact and case-sensitive; only a path of exactly
            // "/identity_parameters" gets the fixed name "PostureCheck".
            if(request.UriPath == "/identity_parameters")
            {
                return "PostureCheck";
            }

            return request.QueryString["application"].Value;
        }

        public void Execute(IHttpRequest request, IHttpResponse response,bool requestFromMilaren)
        {
            this.Validate(request);
            this.ExecuteCore(request, response, requestFromMilaren);
        }
        public enum ComServerErrors
        {
            /// <summary>
            /// The value is fixed at 101.
            /// </summary>
            MultiplePipesForProcess = 101
        }

        protected abstract void ExecuteCore(IHttpRequest request, IHttpResponse response, bool requestFromMilaren);
        
        private bool IsIE11Request(IHttpRequest request)
        {
            string userAgentStr = "User-Agent";
            string IE11Str = "Trident/7.0";
            // The User-Agent key must be found among the header keys by an exact match. The value
            // is then searched for "Trident/7.0" with both strings uppercased, so the version text
            // matches in any letter case.
            return request.Headers.AllKeys != null && request.Headers.AllKeys.Contains(userAgentStr) && request.Headers[userAgentStr].ToUpper().Contains(IE11Str.ToUpper());
        }

        private void Validate(IHttpRequest request)
        {
            foreach (var validator in this.Validators)
            {
                validator.Validate(request);
            }
        }
    }
}
