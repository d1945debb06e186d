/*
 * Turns a hostname into one address through System.Net.Dns, or null when it cannot be resolved.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace MihaZupan.Dns
{
    /// <summary>
    /// Resolves hostnames through <see cref="System.Net.Dns"/>, preferring IPv4 addresses
    /// </summary>
    public class DefaultDnsResolver : IDnsResolver
    {
        public IPAddress TryResolve(string hostname)
        {
            try
            {
                var addresses = System.Net.Dns.GetHostAddresses(hostname);
                // An IPv4 address wins if there is one; otherwise the first address is used, and
                // an empty result gives null.
                return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
            }
            catch (SocketException)
            {
                // A failed lookup gives null, so the caller treats the name as unresolved instead
                // of handling an exception.
                return null;
            }
        }
    }
}
