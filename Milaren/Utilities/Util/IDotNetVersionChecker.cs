namespace Milaren.Utilities.Util
{
    /// <summary>
    /// Checks for .NET Framework version installed on the machine
    /// </summary>
    public interface IDotNetVersionChecker
    {
        bool IsDotNetVersionValid();

        int GetDotNetVersion();
    }
}
