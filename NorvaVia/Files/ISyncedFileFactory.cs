/*
 * Builds a synced file either from an existing directory or from a file ID, a request and a root
 * folder.
 */
using Newtonsoft.Json.Linq;

namespace Solnoto.Files
{
    interface ISyncedFileFactory
    {
        ISyncedFile Build(string directoryPath);
        ISyncedFile Build(string fileId, JObject jsonRequest, string rootFolderPath);
    }
}
