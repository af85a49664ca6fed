/*
 * Internal response shape holding a signature value as a string.
 */
namespace Solnoto.SmartCard
{
    internal class SignHashResponse : Response
    {
        public string signatureValue
        {
            get;
            set;
        }
    }
}
