// Stand-in for the Dropbox .NET API (not served by any registry): the user and app clients and the
// API exception, as DropBoxCloudProvider uses them. The clients take whatever tokens they are given;
// their routes work on the folder that stands for the Dropbox (see DropboxStore), never the network.
using System;
using Dropbox.Api.Auth;
using Dropbox.Api.Files;

namespace Dropbox.Api
{
    /// <summary>
    /// A signed-in user's client.
    /// </summary>
    public class DropboxClient : IDisposable
    {
        public DropboxClient(string oauth2RefreshToken, string appKey, string appSecret)
        {
            Files = new FilesUserRoutes(new DropboxStore());
        }

        public FilesUserRoutes Files { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The app's own client, for the routes that need no user.
    /// </summary>
    public class DropboxAppClient
    {
        public DropboxAppClient(string appKey, string appSecret)
        {
            Auth = new AuthAppRoutes();
        }

        public AuthAppRoutes Auth { get; }
    }

    /// <summary>
    /// A route's failure; ErrorResponse says what went wrong.
    /// </summary>
    public class ApiException<TError> : Exception
    {
        public ApiException(TError errorResponse, string message) : base(message)
        {
            ErrorResponse = errorResponse;
        }

        public TError ErrorResponse { get; }
    }
}
