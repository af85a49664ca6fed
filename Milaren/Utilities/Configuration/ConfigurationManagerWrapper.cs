/*
 * Returns a named configuration section cast to Hashtable: null when absent, InvalidCastException
 * when another type.
 */
namespace Milaren.Utilities.Configuration
{
    using System.Collections;
    using System.Configuration;

    public class ConfigurationManagerWrapper : IConfigurationManagerWrapper
    {
        public Hashtable GetSection(string sectionId)
        {
            return (Hashtable)ConfigurationManager.GetSection(sectionId);
        }
    }
}
