// Stand-in for the Google APIs auth library (not served by any registry): client secrets read from
// their JSON file, and a sign-in that never goes to the network. A token already in the data store
// is used as it is; otherwise the static CodeReceiver is shown the authorisation address and the
// code it returns is turned into a token that is stored for the next sign-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Http;
using Google.Apis.Util.Store;

namespace Google.Apis.Auth.OAuth2
{
    /// <summary>
    /// The client id and secret of one app registration.
    /// </summary>
    public class ClientSecrets
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }
    }

    /// <summary>
    /// A client-secrets JSON file: an "installed" or a "web" object with client_id and client_secret.
    /// </summary>
    public sealed class GoogleClientSecrets
    {
        public ClientSecrets Secrets { get; private set; }

        /// <summary>
        /// Reads the file from the stream, which is left open.
        /// </summary>
        public static GoogleClientSecrets Load(Stream stream)
        {
            using (var document = JsonDocument.Parse(stream))
            {
                JsonElement section;
                if (!document.RootElement.TryGetProperty("installed", out section) && !document.RootElement.TryGetProperty("web", out section))
                {
                    throw new InvalidDataException("The client secrets hold neither an \"installed\" nor a \"web\" object.");
                }

                return new GoogleClientSecrets
                {
                    Secrets = new ClientSecrets
                    {
                        ClientId = ReadString(section, "client_id"),
                        ClientSecret = ReadString(section, "client_secret")
                    }
                };
            }
        }

        private static string ReadString(JsonElement section, string name)
        {
            JsonElement value;
            return section.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }
    }

    /// <summary>
    /// The signed-in user's token; a DriveService takes it as its HttpClientInitializer.
    /// </summary>
    public class UserCredential : IConfigurableHttpClientInitializer
    {
        public UserCredential(string userId, TokenResponse token)
        {
            UserId = userId;
            Token = token;
        }

        public string UserId { get; }

        public TokenResponse Token { get; }
    }

    public static class GoogleWebAuthorizationBroker
    {
        /// <summary>
        /// Stands in for the user signing in with a browser: given the authorisation address, it
        /// returns the authorisation code (null or empty means the user refused). The host program
        /// or a test sets it; sign-ins that find no stored token fail while it is null.
        /// </summary>
        public static Func<Uri, Task<string>> CodeReceiver { get; set; }

        /// <summary>
        /// Returns the credential of the token stored under the user's key in dataStore. Without
        /// one, asks CodeReceiver for a code, makes a token from it and stores it under that key.
        /// </summary>
        public static async Task<UserCredential> AuthorizeAsync(ClientSecrets clientSecrets, IEnumerable<string> scopes, string user, CancellationToken taskCancellationToken, IDataStore dataStore)
        {
            var token = await dataStore.GetAsync<TokenResponse>(user);
            if (token == null || (string.IsNullOrEmpty(token.AccessToken) && string.IsNullOrEmpty(token.RefreshToken)))
            {
                var receiver = CodeReceiver;
                if (receiver == null)
                {
                    throw new InvalidOperationException("No token is stored for \"" + user + "\" and GoogleWebAuthorizationBroker.CodeReceiver is not set, so nobody can sign in.");
                }

                var code = await receiver(AuthorizationUri(clientSecrets, scopes));
                taskCancellationToken.ThrowIfCancellationRequested();
                if (string.IsNullOrEmpty(code))
                {
                    throw new InvalidOperationException("The sign-in was refused: no authorisation code came back.");
                }

                token = new TokenResponse
                {
                    AccessToken = "standin-access-" + Guid.NewGuid().ToString("N"),
                    RefreshToken = "standin-refresh-" + Guid.NewGuid().ToString("N")
                };
                await dataStore.StoreAsync(user, token);
            }

            return new UserCredential(user, token);
        }

        private static Uri AuthorizationUri(ClientSecrets clientSecrets, IEnumerable<string> scopes)
        {
            return new Uri("http://localhost/google/oauth2/auth?response_type=code"
                + "&client_id=" + Uri.EscapeDataString(clientSecrets.ClientId ?? "")
                + "&scope=" + Uri.EscapeDataString(string.Join(" ", scopes ?? Enumerable.Empty<string>())));
        }
    }
}

namespace Google.Apis.Auth.OAuth2.Responses
{
    /// <summary>
    /// The tokens of a signed-in user, as kept in the data store.
    /// </summary>
    public class TokenResponse
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
