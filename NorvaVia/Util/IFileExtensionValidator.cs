/*
 * Declares checks for rejected file extensions and for whether a file is archived.
 */
using System.IO.Abstractions;
using Newtonsoft.Json;

namespace Solnoto.Util
{
    public interface IFileExtensionValidator
    {
        bool IsInvalidExtension(string extension);

        bool IsFileArchived(IFileSystem fileSystem, string filepath);
    }
}
