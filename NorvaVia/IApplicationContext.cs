/*
 * Application setup: exposes the documents path and an Initialize entry point.
 */
using SimpleInjector;
using Solnoto.App;

namespace Solnoto
{
    interface IApplicationContext
    {
        string ApplicationDocumentsPath { get; }

        void Initialize();
    }
}
