/*
 * Turns one raw incoming message string into the response string to return.
 */
namespace Solnoto.Commands
{
    interface IMilarenMessageHandler
    {
        string Handle(string command);
    }
}
