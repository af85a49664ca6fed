/*
 * Three message icon kinds; Error, the first, is the default value.
 */
namespace Milaren.Utilities.UI
{
    public enum MessageIcon
    {
        Error,
        Information,
        Warning
    }
}
