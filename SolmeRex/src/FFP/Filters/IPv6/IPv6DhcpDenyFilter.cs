/*
 * Builds a deny filter that matches IPv6 traffic on DHCP ports 546 and 547 together.
 */
namespace SolmeRex.FFP.Filters.IPv6
{
    public class IPv6DhcpDenyFilter: NetworkFilter
    {
        private const int DHCP_SERVER_PORT = 547;
        private const int DHCP_CLIENT_PORT = 546;


        public IPv6DhcpDenyFilter()
        {
            // FFPSharp keys filters by this name, so a second add of this filter is ignored.
            FilterName = "IPv6-DHCP-Deny-Filter";
            // Weight left at 0, so FFPSharp applies the deny default of 2.
            AddPortCondition(DHCP_SERVER_PORT);
            AddPortCondition(DHCP_CLIENT_PORT);
            FilterPolicy = NetworkFilterPolicy.Deny;
            FilterIPAddressFamily = IPVersion.IPv6;
        }
    }
}
