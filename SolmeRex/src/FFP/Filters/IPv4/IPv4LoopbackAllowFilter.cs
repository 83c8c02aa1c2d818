using System.Net;

namespace SolmeRex.FFP.Filters.IPv4
{
    public class IPv4LoopbackAllowFilter : NetworkFilter
    {
        public IPv4LoopbackAllowFilter()
        {
            FilterName = "IPv4-Loopback-Allow-Filter";
            AddIPAddressCondition(new IPv4AddressFilterRule(IPAddress.Loopback, IPAddress.Parse("255.0.0.0")));
            FilterPolicy = NetworkFilterPolicy.Allow;
            FilterIPAddressFamily = IPVersion.IPv4;
        }
    }
}
