/*
 * Preset IPv6 deny filter whose address rule has a null address and prefix 0, a form that
 * FFPSharp's IPv6 branch accepts explicitly.
 */
namespace SolmeRex.FFP.Filters.IPv6
{
    public class IPv6AllAddressDenyFilter : NetworkFilter
    {
        public IPv6AllAddressDenyFilter()
        {
            FilterName = "IPv6-All-Address-Deny-Filter";
            AddIPAddressCondition(new IPv6AddressFilterRule(null, 0));
            FilterPolicy = NetworkFilterPolicy.Deny;
            FilterIPAddressFamily = IPVersion.IPv6;
        }
    }
}
