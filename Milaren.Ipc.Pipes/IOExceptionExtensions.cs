/*
 * Reads an IOException's HResult by reflection, so the pipe code can compare it against its named
 * error constants.
 */
using System.IO;

namespace Milaren.Ipc.Pipes
{
    /// <summary>Extension methods on the IOException class.</summary>
    internal static class IOExceptionExtensions
    {
        /// <summary>Gets the HResult meta data of the IOException using reflection.</summary>
        internal static int GetHResult(this IOException ex)
        {
            // The lookup searches both public and non-public instance members, so the property is
            // found either way.
            return (int)typeof(IOException).GetProperty("HResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).GetValue(ex);
        }
    }
}
