/*
 * Parse failure whose text sits in Reason, not in Message.
 */
using System;

namespace Milaren.Desktop.DeviceId
{
    public class DeviceDataParsingException : Exception
    {
        public readonly string Reason;

        public DeviceDataParsingException(string reason)
        {
            Reason = reason;
        }
    }
}
