/*
 * Preset IPv4 deny filter with port conditions 67 and 68 and no address, interface or application
 * condition. The int constants convert implicitly to ushort.
 */
namespace SolmeRex.FFP.Filters.IPv4
{
    public class IPv4DhcpDenyFilter : NetworkFilter
    {
        private const int DHCP_SERVER_PORT = 67;
        private const int DHCP_CLIENT_PORT = 68;


        public IPv4DhcpDenyFilter()
        {
            FilterName = "IPv4-DHCP-Deny-Filter";
            AddPortCondition(DHCP_SERVER_PORT);
            AddPortCondition(DHCP_CLIENT_PORT);
            FilterPolicy = NetworkFilterPolicy.Deny;
            FilterIPAddressFamily = IPVersion.IPv4;
        }

    }
}
