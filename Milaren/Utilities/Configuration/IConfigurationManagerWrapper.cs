/*
 * Declares one lookup returning a configuration section, by id, as a Hashtable.
 */
using System.Collections;

namespace Milaren.Utilities.Configuration
{
    public interface IConfigurationManagerWrapper
    {
         System.Collections.Hashtable GetSection (string sectionId);
    }
}
