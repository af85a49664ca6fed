/*
 * Delegate type for callbacks that receive an exception plus an accompanying message.
 */
using System;

namespace Milaren.Utilities.Util
{
    public delegate void RegistryExceptionHandler(Exception ex, string message);
}
