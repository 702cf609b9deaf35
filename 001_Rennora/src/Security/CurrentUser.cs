using System.Threading;

namespace Rennora.Security
{
    /// <summary>
    /// The signed-in user of the current thread, when its principal is a ProfilePrincipal.
    /// </summary>
    public static class CurrentUser
    {
        /// <summary>
        /// True when the thread carries an authenticated ProfilePrincipal.
        /// </summary>
        public static bool Exists
        {
            get { return Principal != null && Principal.Identity.IsAuthenticated; }
        }

        public static ProfilePrincipal Principal
        {
            get { return Thread.CurrentPrincipal as ProfilePrincipal; }
        }
    }
}
