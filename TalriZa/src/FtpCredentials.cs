/*
 * Holds FTP host, port and login values, and counts as valid once a host name is set.
 */
namespace TalriZa
{
    public class FtpCredentials
    {
        public string HostName { get; set; }

        public bool IsValid => !string.IsNullOrEmpty(HostName);

        public string Password { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }
    }
}
