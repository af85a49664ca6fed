using System.IO.Abstractions;
using Solnoto.Com;
using Milaren.Utilities.Extensions;
using Milaren.Utilities.Logging;
using Newtonsoft.Json;

namespace Solnoto.Util
{
    public interface IFileExtensionValidator
    {
        bool IsInvalidExtension(string extension);

        bool IsFileArchived(IFileSystem fileSystem, string filepath);
    }
}
