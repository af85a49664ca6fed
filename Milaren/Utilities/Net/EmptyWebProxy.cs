/*
 * Represents a direct connection: every host is reported as bypassed and GetProxy returns the
 * destination itself.
 */
using System;
using System.Net;

namespace Milaren.Utilities.Net
{
    internal sealed class EmptyWebProxy : IWebProxy
    {
        [NonSerialized] private ICredentials? m_credentials;

        public ICredentials? Credentials
        {
            get => m_credentials;
            set => m_credentials = value;
        }

        public Uri GetProxy(Uri destination) => destination;
        public bool IsBypassed(Uri host) => true;
    }
}
