/*
 * Internal response shape that maps identity IDs to Identity objects.
 */
using System.Collections.Generic;

namespace Solnoto.SmartCard
{
    internal class ListIdentitiesResponse : Response
    {
        public Dictionary<string, Identity> identities
        {
            get;
            set;
        }
    }
}
