/*
 * Gives a login form the CrazyGames user id and token, returning an empty string unless game data
 * and settings exist, the target publisher is CrazyGames, and the user is authenticated. Both
 * getters run the same guard chain in that order.
 */
namespace Martian.Core
{
    /// <summary>
    /// Reads the CrazyGames authenticated unique user id and token from runtime SOA vars.
    /// </summary>
    public static class CrazyIdentityForLogin
    {
        /// <summary>
        /// Null until CrazyIdentityForLoginBootstrap.Awake assigns the serialized vars, so calls
        /// made before then return empty.
        /// </summary>
        internal static SOA.StringVar currentUserId;
        internal static SOA.StringVar currentUserToken;
        internal static SOA.BoolVar isAuthenticated;

        public static string GetCrazyUserIdForLoginForm()
        {
            if (GameData.s == null || GameData.s.settings == null)
            {
                return string.Empty;
            }

            if (GameData.s.settings.targetPublisher != Publisher.CrazyGames)
            {
                return string.Empty;
            }

            // A missing flag counts as not authenticated.
            if (isAuthenticated == null || !isAuthenticated.Value)
            {
                return string.Empty;
            }

            if (currentUserId == null)
            {
                return string.Empty;
            }

            // A var holding null still yields empty, so callers never get null.
            return currentUserId.Value ?? string.Empty;
        }

        /// <summary>
        /// Same guards as the id getter, but reads the token var.
        /// </summary>
        public static string GetCrazyUserTokenForLoginForm()
        {
            if (GameData.s == null || GameData.s.settings == null)
            {
                return string.Empty;
            }

            if (GameData.s.settings.targetPublisher != Publisher.CrazyGames)
            {
                return string.Empty;
            }

            if (isAuthenticated == null || !isAuthenticated.Value)
            {
                return string.Empty;
            }

            if (currentUserToken == null)
            {
                return string.Empty;
            }

            return currentUserToken.Value ?? string.Empty;
        }
    }
}
