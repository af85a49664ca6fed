/*
 * Abstracts building a PipeServer from a pipe name and the PipeSecurity access rules given.
 */
using Milaren.Ipc.Pipes;
using System.IO.Pipes;

namespace NorvaVia.Abstractions
{
    public interface IPipeServerFactory
    {
        PipeServer Create(string pipeName, PipeSecurity pipeSecurity);
    }
}
