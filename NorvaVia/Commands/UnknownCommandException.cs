/*
 * Carries the unrecognized command name: "foo" gives the message "Unknown Command: foo" and
 * Command "foo".
 */
using System;

namespace Solnoto.Commands
{
    public class UnknownCommandException : Exception
    {
        public readonly string Command;
        public UnknownCommandException(string command) : base("Unknown Command: " + command)
        {
            Command = command;
        }
    }
}
