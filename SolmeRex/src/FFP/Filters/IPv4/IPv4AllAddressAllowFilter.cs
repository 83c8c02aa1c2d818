using System.Net;

namespace SolmeRex.FFP.Filters.IPv4
{
    public class IPv4AllAddressAllowFilter : NetworkFilter
    {
        public IPv4AllAddressAllowFilter()
        {
            FilterName = "IPv4-All-Address-Allow-Filter";
            AddIPAddressCondition(new IPv4AddressFilterRule(IPAddress.Parse("0.0.0.0"), IPAddress.Parse("0.0.0.0")));
            FilterPolicy = NetworkFilterPolicy.Allow;
            FilterIPAddressFamily = IPVersion.IPv4;
        }
    }
}
