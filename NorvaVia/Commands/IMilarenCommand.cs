/*
 * A single command that takes the parsed JSON request and returns the response text.
 */
using Newtonsoft.Json.Linq;

namespace Solnoto.Commands
{
    interface IMilarenCommand
    {
        string Execute(JObject rawJsonCommandRequest);
    }
}
