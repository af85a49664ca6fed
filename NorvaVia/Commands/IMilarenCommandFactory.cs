/*
 * Chooses the command object that should handle a given parsed JSON request.
 */
using Newtonsoft.Json.Linq;

namespace Solnoto.Commands
{
    interface IMilarenCommandFactory
    {
        IMilarenCommand GetFor(JObject request);
    }
}
