using System.Collections;
using System.Security.Principal;

namespace Rennora.Security
{
    /// <summary>
    /// A principal that carries per-user profile values; an absent value reads as null.
    /// </summary>
    public class ProfilePrincipal : GenericPrincipal
    {
        private readonly Hashtable profile = new Hashtable();

        public ProfilePrincipal(IIdentity identity, string[] roles) : base(identity, roles)
        {
        }

        public Hashtable Profile
        {
            get { return profile; }
        }
    }
}
