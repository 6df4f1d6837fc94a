namespace TalriZa
{
    /// <summary>
    /// Dropbox sign-in: the access (refresh) token, or for settings kept by older versions the
    /// OAuth1 token and secret.
    /// </summary>
    public class DropBoxCredentials
    {
        public string AccessToken { get; set; }

        public bool IsLegacy => string.IsNullOrEmpty(AccessToken) && !string.IsNullOrEmpty(LegacyToken);

        public bool IsValid => !string.IsNullOrEmpty(AccessToken) || IsLegacy;

        public string LegacyToken { get; set; }

        public string LegacySecret { get; set; }
    }
}
