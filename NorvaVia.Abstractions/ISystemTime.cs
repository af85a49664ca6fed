/*
 * Supplies the current time as a DateTimeOffset behind a replaceable interface.
 */
using System;

namespace NorvaVia.Abstractions
{
    public interface ISystemTime
    {
        DateTimeOffset Now();
    }
}
