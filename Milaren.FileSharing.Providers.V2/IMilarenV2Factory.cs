namespace Milaren.FileSharing.Providers.V2
{
    /// <summary>
    /// A factory for creating V2 providers
    /// </summary>
    public interface IMilarenV2Factory
    {
        /// <summary>
        /// Create a V2 provider
        /// </summary>
        IMilarenV2 Create(V2ClientInfo clientInfo, bool tokenRefreshEnabled);
    }
}
