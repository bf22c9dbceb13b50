/*
 * Holds proxy settings with the port kept as text; Type starts as HTTP/HTTPS, the other strings
 * start empty and both flags start false.
 */
namespace Models
{
    public class ProxyUsageModel
    {
        public string Type { get; set; } = "HTTP/HTTPS";
        public string Server { get; set; } = string.Empty;
        public string Port { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public bool UsingProxy { get; set; }
        public bool IsProxyValid { get; set; }

    }
}
