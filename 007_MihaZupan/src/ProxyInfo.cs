namespace MihaZupan
{
    /// <summary>
    /// Fields are readonly, so an instance cannot change after construction.
    /// </summary>
    public class ProxyInfo
    {
        public readonly string Hostname;
        public readonly int Port;
        public readonly bool Authenticate;
    }
}
