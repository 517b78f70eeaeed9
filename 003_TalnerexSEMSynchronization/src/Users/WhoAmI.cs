/*
 * Describes a WhoAmI function call whose response is read as a User.
 */
using Talnerex.SEM.Synchronization.OData;

namespace Talnerex.SEM.Synchronization.Users
{
    public sealed class WhoAmI : ODataFunction<User>
    {
        public WhoAmI() : base("WhoAmI", null) { }
    }
}
