using System;
using System.Net;
using System.Net.Sockets;
using MihaZupan.Dns;

namespace MihaZupan
{
    /// <summary>
    /// Proxy that forwards all requests to a configured SOCKS5 proxy
    /// </summary>
    public partial class HttpToSocks5Proxy : IWebProxy
    {
        /// <summary>
        /// If true DNS resolution will be performed locally
        /// </summary>
        public bool ResolveHostnamesLocally;

        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Every destination maps to the same local HTTP endpoint, so all requests reach the
        /// internal server, which forwards them over SOCKS5.
        /// </summary>
        public Uri GetProxy(Uri destination) => new Uri($"http://localhost:{InternalServerPort}");

        /// <summary>
        /// No host ever skips the proxy.
        /// </summary>
        public bool IsBypassed(Uri host) => false;
    }
}
