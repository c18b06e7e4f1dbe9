/*
 * Re-exposes the System.Net TLS 1.2, TLS 1.1 and system-default protocol values as constants in
 * this namespace.
 */
namespace HDM330Downloader
{
    public class SecurityProtocolTypeExtensions
    {
        public const System.Net.SecurityProtocolType Tls12 = System.Net.SecurityProtocolType.Tls12;
        public const System.Net.SecurityProtocolType Tls11 = System.Net.SecurityProtocolType.Tls11;
        public const System.Net.SecurityProtocolType SystemDefault = System.Net.SecurityProtocolType.SystemDefault;
    }

}
