/*
 * Supplies the current local time, with its offset, through ISystemTime.
 */
using System;
using NorvaVia.Abstractions;

namespace Solnoto
{
    internal class SystemTime : ISystemTime
    {
        public DateTimeOffset Now()
        {
            return DateTimeOffset.Now;
        }
    }
}
