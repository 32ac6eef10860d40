using UnityEngine;
namespace Martian.Core
{
    /// <summary>
    /// Runtime bootstrap bridge for the login form:
    /// supplies the runtime SOA vars it reads.
    /// </summary>
    public class CrazyIdentityForLoginBootstrap : MonoBehaviour
    {
        [SerializeField] private SOA.StringVar currentUserId;
        [SerializeField] private SOA.BoolVar isAuthenticated;
        [SerializeField] private SOA.StringVar currentUserToken;
        /// <summary>
        /// An unassigned field makes the getters that depend on it return empty text; each
        /// instance's Awake overwrites the shared values.
        /// </summary>
        private void Awake()
        {
            CrazyIdentityForLogin.currentUserId = currentUserId;
            CrazyIdentityForLogin.isAuthenticated = isAuthenticated;
            CrazyIdentityForLogin.currentUserToken = currentUserToken;
        }
    }
}
