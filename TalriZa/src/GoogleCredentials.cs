/*
 * Holds access and refresh codes plus a legacy flag, and is valid when at least one code is
 * non-empty.
 */
namespace TalriZa
{
    public class GoogleCredentials
    {
        public string AccessCode { get; set; }

        public string RefreshCode { get; set; }

        public bool IsLegacy { get; set; }

        public bool IsValid { get => !string.IsNullOrEmpty(AccessCode) || !string.IsNullOrEmpty(RefreshCode); }
    }
}
