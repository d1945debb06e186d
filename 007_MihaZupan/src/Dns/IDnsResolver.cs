using System.Net;

namespace MihaZupan.Dns
{
    /// <summary>
    /// Interface implemented by all DNS resolvers
    /// </summary>
    public interface IDnsResolver
    {
        /// <summary>
        /// Attempts to resolve the IP addresses of the given hostname
        /// </summary>
        /// <param name="hostname">Hostname to resolve</param>
        /// <returns>IP address if resolution succeeds</returns>
        IPAddress TryResolve(string hostname);
    }
}
