using System.Net;

namespace SolmeRex.FFP.Filters.IPv4
{
    public class IPv4AllAddressDenyFilter : NetworkFilter
    {
        public IPv4AllAddressDenyFilter()
        {
            FilterName = "IPv4-All-Address-Deny-Filter";
            // Match-all rule with weight 0, so the deny default of 2 applies.
            AddIPAddressCondition(new IPv4AddressFilterRule(IPAddress.Parse("0.0.0.0"), IPAddress.Parse("0.0.0.0")));
            FilterPolicy = NetworkFilterPolicy.Deny;
            FilterIPAddressFamily = IPVersion.IPv4;
        }
    }
}
