namespace TalriZa
{
    /// <summary>
    /// Dropbox sign-in: the access (refresh) token, or for settings kept by older versions the
    /// OAuth1 token and secret.
    /// </summary>
    public class DropBoxCredentials
    {
        public string AccessToken { get; set; }

        private bool? _isLegacy;

        /// <summary>
        /// Whether these are an older version's settings; unless set (as the Android part sets it for
        /// the settings it reads), true when there is a legacy token and no access token.
        /// </summary>
        public bool IsLegacy
        {
            get => _isLegacy ?? (string.IsNullOrEmpty(AccessToken) && !string.IsNullOrEmpty(LegacyToken));
            set => _isLegacy = value;
        }

        public bool IsValid => !string.IsNullOrEmpty(AccessToken) || IsLegacy;

        public string LegacyToken { get; set; }

        public string LegacySecret { get; set; }
    }
}
