/*
 * Address conditions for NetworkFilter. The base class holds the address, the IPv4 rule adds a
 * subnet mask written as an address, and the IPv6 rule adds a prefix length in bits.
 */
using System.Net;

namespace SolmeRex.FFP
{
    public abstract class IPAddressFilterRule
    {
        public IPAddress IPAddress { get; set; }
    }
    public class IPv4AddressFilterRule : IPAddressFilterRule
    {
        public IPv4AddressFilterRule(IPAddress ipAddress, IPAddress subnet)
        {
            IPAddress = ipAddress;
            Subnet = subnet;
        }
        public IPAddress Subnet { get; set; }
    }
    public class IPv6AddressFilterRule : IPAddressFilterRule
    {
        public IPv6AddressFilterRule(IPAddress ipAddress, byte prefix)
        {
            IPAddress = ipAddress;
            Prefix = prefix;
        }
        /// <summary>
        /// A length in bits, where 128 means a single address and 0 means any address.
        /// </summary>
        public byte Prefix { get; set; }
    }
}
