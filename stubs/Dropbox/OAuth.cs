// Stand-in for the Dropbox .NET API's OAuth 2 code flow with PKCE (not served by any registry). The
// authorise address is a local one; Approve stands in for the user approving it in the browser and
// gives the redirect address with a code and the state, and ProcessCodeFlowAsync turns any code into
// tokens. Nothing goes to the network.
using System;
using System.Threading.Tasks;
using System.Web;

namespace Dropbox.Api
{
    public enum OAuthResponseType
    {
        Code
    }

    public enum TokenAccessType
    {
        Offline
    }

    public class OAuth2Response
    {
        public OAuth2Response(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        public string AccessToken { get; }

        public string RefreshToken { get; }
    }

    public class PKCEOAuthFlow
    {
        private const string AuthorizeAddress = "http://localhost/dropbox/oauth2/authorize";

        /// <summary>
        /// The address to open in a browser for the user to approve the app.
        /// </summary>
        public Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, string redirectUri, string state, bool forceReapprove, bool disableSignup, string requireRole, bool forceReauthentication, TokenAccessType tokenAccessType)
        {
            return new Uri(AuthorizeAddress
                + "?response_type=code"
                + "&client_id=" + Uri.EscapeDataString(clientId ?? "")
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUri ?? "")
                + "&state=" + Uri.EscapeDataString(state ?? "")
                + "&token_access_type=offline");
        }

        /// <summary>
        /// Stands in for the user approving the app at authorizeUri (from GetAuthorizeUri): returns
        /// the redirect address the app then receives, carrying a new code and the request's state.
        /// </summary>
        public static Uri Approve(Uri authorizeUri)
        {
            var query = HttpUtility.ParseQueryString(authorizeUri.Query);
            return new Uri(query["redirect_uri"]
                + "?code=" + Uri.EscapeDataString("standin-code-" + Guid.NewGuid().ToString("N"))
                + "&state=" + Uri.EscapeDataString(query["state"] ?? ""));
        }

        /// <summary>
        /// Exchanges the code from the redirect address for an access and a refresh token.
        /// </summary>
        public Task<OAuth2Response> ProcessCodeFlowAsync(string code, string appKey, string redirectUri)
        {
            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentException("No authorisation code was given.", nameof(code));
            }

            return Task.FromResult(new OAuth2Response("standin-access-" + Guid.NewGuid().ToString("N"), "standin-refresh-" + Guid.NewGuid().ToString("N")));
        }
    }
}

namespace Dropbox.Api.Auth
{
    public class TokenFromOAuth1Result
    {
        public TokenFromOAuth1Result(string oauth2Token)
        {
            Oauth2Token = oauth2Token;
        }

        public string Oauth2Token { get; }
    }

    public class AuthAppRoutes
    {
        internal AuthAppRoutes()
        {
        }

        /// <summary>
        /// Trades an OAuth 1 token and secret from older sign-ins for an OAuth 2 token.
        /// </summary>
        public Task<TokenFromOAuth1Result> TokenFromOauth1Async(string oauth1Token, string oauth1TokenSecret)
        {
            return Task.FromResult(new TokenFromOAuth1Result("standin-oauth2-" + Guid.NewGuid().ToString("N")));
        }
    }
}
