/*
 * Preset IPv6 allow filter for ::1 with prefix 128, so it matches only that single loopback
 * address.
 */
using System.Net;

namespace SolmeRex.FFP.Filters.IPv6
{
    public class IPv6LoopbackAllowFilter : NetworkFilter
    {
        public IPv6LoopbackAllowFilter()
        {
            FilterName = "IPv6-Loopback-Allow-Filter";
            AddIPAddressCondition(new IPv6AddressFilterRule(IPAddress.IPv6Loopback, 128));
            FilterPolicy = NetworkFilterPolicy.Allow;
            FilterIPAddressFamily = IPVersion.IPv6;
        }
    }
}
