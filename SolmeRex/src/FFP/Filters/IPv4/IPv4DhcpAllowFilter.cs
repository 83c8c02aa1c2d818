/*
 * Preset IPv4 allow filter with port conditions 67 and 68 and no address, interface or application
 * condition. The int constants convert implicitly to ushort.
 */
namespace SolmeRex.FFP.Filters.IPv4
{
    public class IPv4DhcpAllowFilter : NetworkFilter
    {
        private const int DHCP_SERVER_PORT = 67;
        private const int DHCP_CLIENT_PORT = 68;

        public IPv4DhcpAllowFilter()
        {
            FilterName = "IPv4-DHCP-Allow-Filter";
            AddPortCondition(DHCP_SERVER_PORT);
            AddPortCondition(DHCP_CLIENT_PORT);
            FilterPolicy = NetworkFilterPolicy.Allow;
            FilterIPAddressFamily  = IPVersion.IPv4;
        }
    }
}
