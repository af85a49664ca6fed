namespace Milaren.LocalComServerIntegration
{
    /// <summary>
    /// Properties an application adds about itself at run time.
    /// </summary>
    public interface IDynamicApplicationProperties
    {
        object GetProperties();
    }
}
