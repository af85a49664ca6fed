/*
 * Declares a single operation that deletes an entry by file name.
 */
namespace Solnoto.Util
{
    internal interface IMSMruList
    {
        void DeleteMru(string fileName);
    }
}
