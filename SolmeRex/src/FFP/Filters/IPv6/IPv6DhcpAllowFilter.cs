/*
 * Preset IPv6 allow filter with port conditions 547 and 546, the DHCPv6 server and client ports.
 * It has no address, interface or application condition.
 */
namespace SolmeRex.FFP.Filters.IPv6
{
    public class IPv6DhcpAllowFilter : NetworkFilter
    {
        private const int DHCP_SERVER_PORT = 547;
        private const int DHCP_CLIENT_PORT = 546;
        
        public IPv6DhcpAllowFilter()
        {
            FilterName = "IPv6-DHCP-Allow-Filter";
            AddPortCondition(DHCP_SERVER_PORT);
            AddPortCondition(DHCP_CLIENT_PORT);
            FilterPolicy = NetworkFilterPolicy.Allow;
            FilterIPAddressFamily = IPVersion.IPv6;
        }
    }
}
