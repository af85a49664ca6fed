/*
 * Response subtype carrying only a text error message.
 */
namespace Solnoto.SmartCard
{
    public class ErrorResponse : Response
    {
        public string errorMessage
        {
            get;
            set;
        }
    }
}
