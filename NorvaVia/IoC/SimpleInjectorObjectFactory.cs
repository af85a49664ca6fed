/*
 * Puts a SimpleInjector container behind IObjectFactory. It creates an empty container when none
 * is given and runs the optional configure action on it once, in the constructor. Each lookup goes
 * straight to the container.
 */
using SimpleInjector;
using System;

namespace Solnoto.IoC
{
    public class SimpleInjectorObjectFactory : IObjectFactory
    {
        private Container container;

        public SimpleInjectorObjectFactory(Container container = null, Action<Container> configure = null)
        {
            this.container = container ?? new Container();

            if (configure != null)
            {
                configure(this.container);
            }
        }

        public T GetInstance<T>() where T : class
        {
           return container.GetInstance<T>();
        }

        public object GetInstance(Type type)
        {
            return container.GetInstance(type);
        }
    }
}
