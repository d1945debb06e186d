/*
 * Integration tests for the HTTP-to-SOCKS5 proxy against real loopback servers. The Loopback
 * fixture starts an echoing origin server and two microsocks processes, one open and one needing
 * credentials, and shares them across the test class. Tests send plain requests through
 * HttpClient, or a hand-written CONNECT over raw TCP. They cover forwarding, tunnelling, refused
 * credentials, where names are resolved, and stopping the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MihaZupan;
using MihaZupan.Dns;
using Xunit;

namespace MihaZupan.Tests
{
    /// <summary>
    /// An origin web server on loopback (IPv4 and, where present, IPv6) that answers with the request line it saw,
    /// and two microsocks servers on 127.0.0.1, one open and one that asks for user/secret.
    /// </summary>
    public sealed class Loopback : IDisposable
    {
        /// <summary>
        /// Set once in the constructor; the tests build proxy and origin URLs from them.
        /// </summary>
        public readonly int OriginPort, OpenSocksPort, AuthSocksPort;
        private readonly TcpListener[] _origin;
        private readonly Process[] _socks;

        public Loopback()
        {
            var v4 = new TcpListener(IPAddress.Loopback, 0);
            v4.Start();
            OriginPort = ((IPEndPoint)v4.LocalEndpoint).Port;
            // Tries the IPv4 origin's port on IPv6 too, so "localhost" reaches the origin
            // whichever family it resolves to; without IPv6 only the IPv4 listener is used.
            var v6 = new TcpListener(IPAddress.IPv6Loopback, OriginPort);
            try { v6.Start(); } catch (SocketException) { v6 = null; }
            _origin = v6 == null ? [v4] : [v4, v6];
            foreach (var listener in _origin)
                _ = Serve(listener);
            OpenSocksPort = FreePort();
            AuthSocksPort = FreePort();
            _socks = [StartSocks(OpenSocksPort, ""), StartSocks(AuthSocksPort, " -u user -P secret")];
        }

        private static async Task Serve(TcpListener listener)
        {
            while (true)
            {
                // Handles one request per connection: it reads only the request line, echoes it in
                // the body with a matching Content-Length, and closes.
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var requestLine = new StreamReader(stream).ReadLine();
                var body = "origin saw " + requestLine;
                await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
            }
        }

        /// <summary>
        /// Binds to port 0 to let the system pick a port, then releases it for microsocks to use.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Process StartSocks(int port, string auth)
        {
            var process = Process.Start("microsocks", $"-i 127.0.0.1 -p {port}{auth}");
            // Polls until the SOCKS server accepts a connection, retrying up to 50 times 100 ms
            // apart; after that the SocketException reaches the caller.
            for (var tries = 0; ; tries++)
                try
                {
                    using var probe = new TcpClient("127.0.0.1", port);
                    return process;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
        }

        /// <summary>
        /// Ends the SOCKS processes and stops the origin listeners once every test in the class has
        /// run.
        /// </summary>
        public void Dispose()
        {
            foreach (var process in _socks)
                process.Kill();
            foreach (var listener in _origin)
                listener.Stop();
        }
    }

    /// <summary>
    /// IClassFixture shares one Loopback instance among all tests in this class.
    /// </summary>
    public class HttpToSocks5ProxyTests : IClassFixture<Loopback>
    {
        private readonly Loopback _loopback;

        public HttpToSocks5ProxyTests(Loopback loopback) => _loopback = loopback;

        private static Task<HttpResponseMessage> Get(HttpToSocks5Proxy proxy, string url) =>
            new HttpClient(new HttpClientHandler { Proxy = proxy }).GetAsync(url);

        /// <summary>
        /// Maps one name to one address, returns null for any other, and counts its calls to show
        /// whether the proxy consulted it.
        /// </summary>
        private class MapResolver(string name, IPAddress address) : IDnsResolver
        {
            public int Calls;
            public IPAddress TryResolve(string hostname)
            {
                Calls++;
                return hostname == name ? address : null;
            }
        }

        [Fact]
        public async Task PlainRequestIsForwardedInOriginForm()
        {
            var proxy = new HttpToSocks5Proxy("127.0.0.1", _loopback.OpenSocksPort);
            var response = await Get(proxy, $"http://127.0.0.1:{_loopback.OriginPort}/page?q=1");
            // HttpClient sends the absolute URL to the proxy; the origin must see only path and
            // query.
            Assert.Equal("origin saw GET /page?q=1 HTTP/1.1", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ConnectOpensAnAuthenticatedTunnel()
        {
            var proxy = new HttpToSocks5Proxy("127.0.0.1", _loopback.AuthSocksPort, "user", "secret");
            // Raw TCP to the proxy's own port lets the test write the CONNECT request itself.
            using var client = new TcpClient("127.0.0.1", proxy.InternalServerPort);
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            await stream.WriteAsync(Encoding.ASCII.GetBytes($"CONNECT localhost:{_loopback.OriginPort} HTTP/1.1\r\n\r\n"));
            Assert.Equal("HTTP/1.1 200 Connection established", reader.ReadLine());
            // The empty line ends the confirmation head; what follows comes straight from the
            // origin through the tunnel.
            Assert.Equal("", reader.ReadLine());
            await stream.WriteAsync(Encoding.ASCII.GetBytes("GET /inside HTTP/1.1\r\nHost: x\r\n\r\n"));
            Assert.EndsWith("origin saw GET /inside HTTP/1.1", reader.ReadToEnd());
        }

        [Theory]
        [InlineData("wrong")]
        [InlineData(null)]
        public async Task RefusedCredentialsAnswerBadGateway(string password)
        {
            // Without credentials the method offer does not match the server's, and a wrong
            // password is rejected; both must surface as 502.
            var proxy = password == null
                ? new HttpToSocks5Proxy("127.0.0.1", _loopback.AuthSocksPort)
                : new HttpToSocks5Proxy("127.0.0.1", _loopback.AuthSocksPort, "user", password);
            var response = await Get(proxy, $"http://127.0.0.1:{_loopback.OriginPort}/");
            Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
        }

        [Fact]
        public async Task NamesAreResolvedByTheSocksServerUnlessLocalResolutionIsSet()
        {
            var resolver = new MapResolver("origin.invalid", IPAddress.Loopback);
            var proxy = new HttpToSocks5Proxy("127.0.0.1", _loopback.OpenSocksPort) { DnsResolver = resolver };
            // Without local resolution the resolver is never called: the SOCKS server resolves
            // localhost but cannot resolve origin.invalid, giving 502.
            Assert.Equal(HttpStatusCode.OK, (await Get(proxy, $"http://localhost:{_loopback.OriginPort}/")).StatusCode);
            Assert.Equal(HttpStatusCode.BadGateway, (await Get(proxy, $"http://origin.invalid:{_loopback.OriginPort}/")).StatusCode);
            Assert.Equal(0, resolver.Calls);

            proxy.ResolveHostnamesLocally = true;
            Assert.Equal(HttpStatusCode.OK, (await Get(proxy, $"http://origin.invalid:{_loopback.OriginPort}/")).StatusCode);
            Assert.Equal(HttpStatusCode.BadGateway, (await Get(proxy, $"http://unknown.invalid:{_loopback.OriginPort}/")).StatusCode);
        }

        [Fact]
        public async Task DefaultResolverResolvesLocally()
        {
            // The default resolver must resolve localhost itself and send the address on to the
            // SOCKS server.
            var proxy = new HttpToSocks5Proxy("127.0.0.1", _loopback.OpenSocksPort) { ResolveHostnamesLocally = true };
            Assert.Equal(HttpStatusCode.OK, (await Get(proxy, $"http://localhost:{_loopback.OriginPort}/")).StatusCode);
        }

        [Fact]
        public void StoppedServerRefusesConnections()
        {
            var proxy = new HttpToSocks5Proxy("127.0.0.1", _loopback.OpenSocksPort);
            var port = proxy.InternalServerPort;
            proxy.StopInternalServer();
            // Once the internal server is stopped, connecting to its former port must fail.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
        }
    }
}
