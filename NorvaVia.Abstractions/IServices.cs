using System;
using System.Collections.Generic;

namespace NorvaVia.Abstractions
{
    /// <summary>
    /// Defines an object that provides the types of multiple IService objects
    /// </summary>
    public interface IServices
    {
        Type[] GetServices();
    }
}
