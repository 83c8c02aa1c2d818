/*
 * Preset IPv4 allow filter whose only condition is port 53. With no weight set, FFPSharp applies
 * the allow default of 5.
 */
namespace SolmeRex.FFP.Filters.IPv4
{
    public class IPv4DnsAllowFilter : NetworkFilter
    {
        private const int DNS_PORT = 53;
        public IPv4DnsAllowFilter()
        {
            FilterName = "IPv4-DNS-Allow-Filter";
            AddPortCondition(DNS_PORT);
            FilterPolicy = NetworkFilterPolicy.Allow;
            FilterIPAddressFamily = IPVersion.IPv4;
        }

    }
}
