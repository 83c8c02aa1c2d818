/*
 * Preset IPv6 allow filter whose address rule has a null address and prefix 0, a form that
 * FFPSharp's IPv6 branch accepts explicitly.
 */
namespace SolmeRex.FFP.Filters.IPv6
{
    public class IPv6AllAddressAllowFilter : NetworkFilter
    {
        public IPv6AllAddressAllowFilter()
        {
            FilterName = "IPv6-All-Address-Allow-Filter";
            AddIPAddressCondition(new IPv6AddressFilterRule(null, 0));
            FilterPolicy = NetworkFilterPolicy.Allow;
            FilterIPAddressFamily = IPVersion.IPv6;
        }
    }
}
