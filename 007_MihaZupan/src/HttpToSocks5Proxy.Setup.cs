using System;
using System.Net;
using System.Net.Sockets;
using MihaZupan.Dns;

namespace MihaZupan
{
    public partial class HttpToSocks5Proxy : IWebProxy
    {
        /// <summary>
        /// The port the proxies web server is currently running on (IPv4)
        /// </summary>
        public int InternalServerPort => ((IPEndPoint)_socket.LocalEndPoint).Port;

        /// <summary>
        /// Changes the <see cref="IDnsResolver" /> used to resolve IP addresses locally
        /// </summary>
        public IDnsResolver DnsResolver
        {
            // Null is rejected, so a resolver is always present once this setter has run.
            set => _resolver = value ?? throw new ArgumentNullException(nameof(DnsResolver));
        }

        /// <summary>
        /// Stops the internal web server if currently running
        /// </summary>
        public void StopInternalServer()
        {
            // Locking on this instance serializes stopping with other code that locks the same
            // object, so the server is not stopped twice at once.
            lock (this)
                Stop();
        }
    }
}
