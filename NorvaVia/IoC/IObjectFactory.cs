/*
 * Resolves objects by type. MilarenCommandFactory uses the generic form to obtain command
 * instances.
 */
using System;
using SimpleInjector;

namespace Solnoto.IoC
{
    public interface IObjectFactory
    {
        T GetInstance<T>()
            where T : class;

        object GetInstance(Type type);
    }
}
