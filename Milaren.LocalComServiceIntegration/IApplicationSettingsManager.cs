/*
 * Finds an application's settings by name; the shown implementation returns null for unknown
 * names.
 */
namespace Milaren.LocalComServiceIntegration
{
    public interface IApplicationSettingsManager
    {
        ApplicationSettings GetSettings(string applicationName);
    }
}
