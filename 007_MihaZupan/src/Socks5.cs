/*
 * Opens a TCP connection to the SOCKS5 server and performs the handshake. It offers one
 * authentication method, sends credentials when required, then sends a CONNECT request. The target
 * is given as a name or as an address. The server's reply is read in full, so the returned socket
 * carries only target data. On any failure the socket is disposed and the exception passes to the
 * caller.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MihaZupan.Dns;

namespace MihaZupan
{
    /// <summary>
    /// Client side of SOCKS5 (RFC 1928) with username/password authentication (RFC 1929)
    /// </summary>
    internal static class Socks5
    {
        /// <summary>
        /// Opens a connection to host:port through the proxy. The target goes as a name unless
        /// a resolver is given or the host is an address already.
        /// </summary>
        public static async Task<Socket> ConnectAsync(ProxyInfo proxy, string host, int port, IDnsResolver resolver)
        {
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                await socket.ConnectAsync(proxy.Hostname, proxy.Port);
                // The stream does not own the socket, so disposing it leaves the socket open for
                // the caller.
                using var stream = new NetworkStream(socket, false);
                // Greeting: version 5 and exactly one method, 2 for username/password or 0 for
                // none. The server must echo that method or the connection fails.
                byte method = (byte)(proxy.Authenticate ? 2 : 0);
                await stream.WriteAsync(new byte[] { 5, 1, method });
                if ((await ReadAsync(stream, 2))[1] != method)
                    throw new IOException("The SOCKS5 server accepted no offered authentication method");
                if (proxy.Authenticate)
                {
                    byte[] user = Encoding.UTF8.GetBytes(proxy.Username), password = Encoding.UTF8.GetBytes(proxy.Password);
                    // Subnegotiation version 1, then the length-prefixed username and password; a
                    // status byte of 0 means accepted.
                    await stream.WriteAsync((byte[])[1, (byte)user.Length, .. user, (byte)password.Length, .. password]);
                    if ((await ReadAsync(stream, 2))[1] != 0)
                        throw new IOException("The SOCKS5 server rejected the username or password");
                }

                // An address literal is sent as is; a name is resolved here only when a resolver
                // is given, and otherwise left to the server.
                if (!IPAddress.TryParse(host, out var address) && resolver != null)
                    address = resolver.TryResolve(host) ?? throw new IOException($"Could not resolve {host}");
                byte[] name = Encoding.ASCII.GetBytes(host);
                // Address type 3 is a length-prefixed name, 1 is a 4-byte IPv4 address and 4 is a
                // 16-byte IPv6 address.
                byte[] destination = address == null
                    ? [3, (byte)name.Length, .. name]
                    : [(byte)(address.AddressFamily == AddressFamily.InterNetworkV6 ? 4 : 1), .. address.GetAddressBytes()];
                // CONNECT request: version 5, command 1, reserved 0, the address, then the port
                // big-endian, so 8080 becomes 0x1F, 0x90.
                await stream.WriteAsync((byte[])[5, 1, 0, .. destination, (byte)(port >> 8), (byte)port]);

                var reply = await ReadAsync(stream, 5);
                if (reply[1] != 0)
                    throw new IOException($"The SOCKS5 server could not connect to {host}:{port} (reply {reply[1]})");
                // The first read took the header plus one address byte, so this reads the rest of
                // the address and two port bytes. For IPv4 that is 3 + 2 = 5 bytes, ten bytes in
                // all. For a name, reply[4] is its length n, giving n + 2.
                await ReadAsync(stream, (reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : reply[4] + 1) + 1);
                return socket;
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }

        private static async Task<byte[]> ReadAsync(Stream stream, int count)
        {
            var buffer = new byte[count];
            await stream.ReadExactlyAsync(buffer);
            return buffer;
        }
    }
}
