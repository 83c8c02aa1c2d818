/*
 * Preset IPv6 deny filter whose only condition is port 53. With no weight set, FFPSharp applies
 * the deny default of 2.
 */
namespace SolmeRex.FFP.Filters.IPv6
{
    public class IPv6DnsDenyFilter :NetworkFilter
    {
        private const int DNS_PORT = 53;

        public IPv6DnsDenyFilter()
        {
            FilterName = "IPv6-DNS-Deny-Filter";
            AddPortCondition(DNS_PORT);
            FilterPolicy = NetworkFilterPolicy.Deny;
            FilterIPAddressFamily = IPVersion.IPv6;
        }
    }
}
