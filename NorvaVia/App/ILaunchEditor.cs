/*
 * A contract with one method that takes a file name and a file ID.
 */
namespace Solnoto.App
{
    interface ILaunchEditor
    {
        void Editor(string fileName, string fileID);
    }
}
