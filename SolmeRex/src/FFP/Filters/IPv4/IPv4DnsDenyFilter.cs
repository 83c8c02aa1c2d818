/*
 * Preset IPv4 deny filter whose only condition is port 53. With no weight set, FFPSharp applies
 * the deny default of 2.
 */
namespace SolmeRex.FFP.Filters.IPv4
{
    public class IPv4DnsDenyFilter: NetworkFilter
    {
        private const int DNS_PORT = 53;

        public IPv4DnsDenyFilter()
        {
            FilterName = "IPv4-DNS-Deny-Filter";
            AddPortCondition(DNS_PORT);
            FilterPolicy = NetworkFilterPolicy.Deny;
            FilterIPAddressFamily = IPVersion.IPv4;
        }
    }
}
