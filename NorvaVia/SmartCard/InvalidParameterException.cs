/*
 * Exception type that only forwards its message to the base Exception.
 */
using System;

namespace Solnoto.SmartCard
{
    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string message) : base(message)
        {
        }
    }
}
