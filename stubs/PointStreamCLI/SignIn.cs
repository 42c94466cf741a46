// Stand-in for the native point-cloud engine (CLI): OpenID Connect sign-in for protected point-cloud servers.
using System;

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
        /// <summary>The client that signs in for the given URL, or null if the URL needs no sign-in.</summary>
        public OIDCAuthorizationClient findClient(string url)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Signs in to one provider.</summary>
    public class OIDCAuthorizationClient
    {
        public string Name { get; set; }

        /// <summary>How often, in milliseconds, the login status should be polled while a sign-in runs.</summary>
        public int CheckIntervalMs { get; set; }

        public LoginStatus checkLoginStatus()
        {
            throw new NotImplementedException();
        }

        public OIDCAuthentication authentication()
        {
            throw new NotImplementedException();
        }

        public string getLoginUrl()
        {
            throw new NotImplementedException();
        }
    }
}
