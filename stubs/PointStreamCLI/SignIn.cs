// Stand-in for the native point-cloud engine (CLI): OpenID Connect sign-in for protected point-cloud servers.
// The registry knows no sign-in provider, so no URL needs a sign-in: every point-cloud URL counts as public.
namespace CLI
{
    public enum LoginStatus
    {
        NO_LOGIN,
        OKAY,
    }

    /// <summary>The credentials a signed-in client adds to its requests.</summary>
    public class OIDCAuthentication
    {
        public string AccessToken { get; set; }
    }

    /// <summary>The sign-in providers known for point-cloud URLs.</summary>
    public class OIDCAuthorizationRegistry
    {
        /// <summary>The client that signs in for the given URL, or null if the URL needs no sign-in (always: no provider is known).</summary>
        public OIDCAuthorizationClient findClient(string url)
        {
            return null;
        }
    }

    /// <summary>Signs in to one provider.</summary>
    public class OIDCAuthorizationClient
    {
        public string Name { get; set; }

        /// <summary>How often, in milliseconds, the login status should be polled while a sign-in runs.</summary>
        public int CheckIntervalMs { get; set; }

        /// <summary>The provider's sign-in page.</summary>
        public string LoginUrl { get; set; }

        /// <summary>The credentials once signed in, else null.</summary>
        public OIDCAuthentication Authentication { get; set; }

        public LoginStatus checkLoginStatus()
        {
            return Authentication != null ? LoginStatus.OKAY : LoginStatus.NO_LOGIN;
        }

        public OIDCAuthentication authentication()
        {
            return Authentication;
        }

        public string getLoginUrl()
        {
            return LoginUrl;
        }
    }
}
