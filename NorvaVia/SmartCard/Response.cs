/*
 * Empty base type shared by the smart card response classes.
 */
namespace Solnoto.SmartCard
{
    public class Response
    {
    }
}
