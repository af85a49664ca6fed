/*
 * Response subtype carrying a settable array of Algorithm values, with no other state.
 */
namespace Solnoto.SmartCard
{
    internal class SupportedAlgorithmsResponse : Response
    {
        public Algorithm[] algorithms
        {
            get;
            set;
        }
    }
}
