/*
 * Preset IPv6 allow filter whose only condition is port 53. With no weight set, FFPSharp applies
 * the allow default of 5.
 */
namespace SolmeRex.FFP.Filters.IPv6
{
    public class IPv6DnsAllowFilter : NetworkFilter
    {
        private const int DNS_PORT = 53;
        public IPv6DnsAllowFilter()
        {
            FilterName = "IPv6-DNS-Allow-Filter";
            AddPortCondition(DNS_PORT);
            FilterPolicy = NetworkFilterPolicy.Allow;
            FilterIPAddressFamily = IPVersion.IPv6;
        }


    }
}
