// Stand-in for the proxy setting of the DomainModel namespace that ProxyUtility reads.
namespace Torritix.SupportAssist.Client.DomainModel
{
    public enum EProxyOption
    {
        Direct,
        Manual
    }

    public class Proxy
    {
        public EProxyOption ProxyOption { get; set; }

        public string ProxyAddress { get; set; }

        public int ProxyPort { get; set; }

        public bool IsAuthenticationRequired { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxySecretCode { get; set; }
    }
}
