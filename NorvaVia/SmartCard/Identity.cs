/*
 * Data holder for one identity, holding its certificate as a string.
 */
namespace Solnoto.SmartCard
{
    public class Identity
    {
        public string certificate
        {
            get;
            set;
        }
    }
}
