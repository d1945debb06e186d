/*
 * Runs a small HTTP proxy on loopback that forwards through SOCKS5. The constructor binds the
 * socket and starts the accept loop, and each connection is handled on its own. A handler reads
 * the request head and opens a SOCKS5 connection to the target. It then sends either a CONNECT
 * confirmation or a rewritten request, and copies bytes both ways until one side finishes.
 * Failures before the SOCKS connection exists are answered with an empty error response.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MihaZupan.Dns;

namespace MihaZupan
{
    public partial class HttpToSocks5Proxy
    {
        private readonly ProxyInfo _proxy;
        private readonly Socket _socket;
        /// <summary>
        /// Consulted only when ResolveHostnamesLocally is set; otherwise null is passed and the
        /// SOCKS server resolves the name.
        /// </summary>
        private IDnsResolver _resolver = new DefaultDnsResolver();

        public HttpToSocks5Proxy(string socks5Hostname, int socks5Port, int internalServerPort = 0)
            : this(new ProxyInfo(socks5Hostname, socks5Port), internalServerPort)
        {
        }

        public HttpToSocks5Proxy(string socks5Hostname, int socks5Port, string username, string password, int internalServerPort = 0)
            : this(new ProxyInfo(socks5Hostname, socks5Port, username, password), internalServerPort)
        {
        }

        /// <param name="internalServerPort">Port of the internal web server on loopback; 0 picks a free one</param>
        public HttpToSocks5Proxy(ProxyInfo proxy, int internalServerPort = 0)
        {
            _proxy = proxy;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Listens on IPv4 loopback only; port 0 lets the system choose a free port.
            _socket.Bind(new IPEndPoint(IPAddress.Loopback, internalServerPort));
            _socket.Listen(100);
            // Not awaited, so the constructor returns while connections are being accepted.
            _ = AcceptConnections();
        }

        /// <summary>
        /// Closing the socket makes the pending AcceptAsync throw, and the catch in
        /// AcceptConnections ends the loop quietly.
        /// </summary>
        private void Stop() => _socket.Close();

        private async Task AcceptConnections()
        {
            try
            {
                while (true)
                    _ = HandleConnection(await _socket.AcceptAsync());
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        private async Task HandleConnection(Socket client)
        {
            using var clientStream = new NetworkStream(client, true);
            // Tracks which reply to send if a step throws: 400 while parsing, 502 while
            // connecting, and null once connected so later failures send nothing.
            var status = "400 Bad Request";
            try
            {
                var head = await ReadHead(clientStream);
                var request = head[0].Split(' ');
                bool tunnel = request[0] == "CONNECT";
                var uri = new Uri(tunnel ? "http://" + request[1] : request[1]);

                status = "502 Bad Gateway";
                using var target = new NetworkStream(await Socks5.ConnectAsync(_proxy, uri.DnsSafeHost, uri.Port, ResolveHostnamesLocally ? _resolver : null), true);
                status = null;
                var forward = tunnel
                    ? "HTTP/1.1 200 Connection established\r\n\r\n"
                    : string.Join("\r\n", head.Skip(1)
                        .Where(h => !h.StartsWith("Proxy-", StringComparison.OrdinalIgnoreCase) && !h.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase))
                        .Prepend($"{request[0]} {uri.PathAndQuery} {request[2]}")
                        .Append("Connection: close\r\n\r\n"));
                // The confirmation goes back to the client; the rewritten head goes to the target,
                // and any request body still in clientStream follows in the copy below.
                await (tunnel ? clientStream : target).WriteAsync(Encoding.ASCII.GetBytes(forward));
                // Returns as soon as either direction finishes; the using declarations then close
                // both sockets, which ends the other copy.
                await Task.WhenAny(clientStream.CopyToAsync(target), target.CopyToAsync(clientStream));
            }
            catch (Exception) when (status != null)
            {
                await clientStream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Reads the request line and headers, up to the empty line, leaving any body in the stream
        /// </summary>
        private static async Task<string[]> ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            var b = new byte[1];
            // Reads one byte at a time so nothing past the blank line is taken from the stream.
            // The string check runs only after a '\n'. If the client closes early,
            // ReadExactlyAsync throws.
            while (b[0] != '\n' || !head.ToString().EndsWith("\r\n\r\n"))
            {
                await stream.ReadExactlyAsync(b);
                head.Append((char)b[0]);
            }
            // Drops the final "\r\n\r\n"; element 0 is the request line and the rest are header
            // lines.
            return head.ToString(0, head.Length - 4).Split("\r\n");
        }
    }
}
