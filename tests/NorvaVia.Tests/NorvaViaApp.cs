using System;
using System.Windows.Forms;
using SimpleInjector;
using Solnoto;

namespace NorvaVia.Tests
{
    /// <summary>
    /// The classes as the tray app joins them: a container filled by Context's own registration code.
    /// The start's signature check refuses here, so tests begin behind it.
    /// </summary>
    internal static class NorvaViaApp
    {
        internal static Container Build()
        {
            var container = new Container();
            Context.RegisterDependencyInjection(container, new Window());
            return container;
        }

        internal static string NewFolder()
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "norvavia-tests", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(path);
            return path;
        }
    }
}
