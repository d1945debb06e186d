/*
 * Holds read-only settings for reaching a proxy: host, port and optional credentials.
 */
namespace MihaZupan
{
    public class ProxyInfo
    {
        public readonly string Hostname;
        public readonly int Port;
        public readonly bool Authenticate;
        public readonly string Username;
        public readonly string Password;

        public ProxyInfo(string hostname, int port)
        {
            Hostname = hostname;
            Port = port;
        }

        public ProxyInfo(string hostname, int port, string username, string password)
            : this(hostname, port)
        {
            // Only this constructor sets Authenticate; the two-argument one leaves it false and
            // both credentials null.
            Authenticate = true;
            Username = username;
            Password = password;
        }
    }
}
