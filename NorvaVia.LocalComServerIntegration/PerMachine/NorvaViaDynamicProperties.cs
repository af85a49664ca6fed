/*
 * Reports a fixed property set: one anonymous object whose server_access_policy value is
 * "per-machine".
 */
namespace NorvaVia.LocalComServerIntegration.PerMachine;

public class NorvaViaDynamicProperties : Milaren.LocalComServerIntegration.IDynamicApplicationProperties
{
    public object GetProperties()
    {
        // Each call builds and returns a new anonymous object.
        return new
        {
            server_access_policy = "per-machine"
        };
    }
}
