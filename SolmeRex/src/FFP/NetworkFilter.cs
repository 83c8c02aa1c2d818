/*
 * Data object that describes one filter: its name, allow or deny policy, IP family, weight and
 * four lists of interface, port, application and address conditions. FFPSharp reads it to build an
 * FFPFilter. The preset filters fill it through the Add methods, while NetworkFilterBuilder
 * replaces the lists whole through the setters.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace SolmeRex.FFP
{
    public class NetworkFilter
    {

        private List<NetworkInterface> _networkInterfaceConditions = new List<NetworkInterface>();
        private List<ushort> _portConditions = new List<ushort>();
        private List<ApplicationFilterRule> _applicationConditions = new List<ApplicationFilterRule>();
        private List<IPAddressFilterRule> _ipAddressConditions = new List<IPAddressFilterRule>();

        public void AddPortCondition(ushort portCondition)
        {
            _portConditions.Add(portCondition);
        }

        public void AddNetworkInterfaceCondition(NetworkInterface networkInterface)
        {
            _networkInterfaceConditions.Add(networkInterface);
        }

        /// <summary>
        /// The two overloads accept only the concrete rule types, which FFPSharp later casts back
        /// to according to the filter's IP family. A rule of the other family is accepted here but
        /// skipped during conversion.
        /// </summary>
        public void AddIPAddressCondition(IPv4AddressFilterRule ipAddressFilterRule)
        {
            _ipAddressConditions.Add(ipAddressFilterRule);
        }

        public void AddIPAddressCondition(IPv6AddressFilterRule ipAddressFilterRule)
        {
            _ipAddressConditions.Add(ipAddressFilterRule);
        }

        public void AddApplicationCondition(ApplicationFilterRule applicationFilterRule)
        {
            _applicationConditions.Add(applicationFilterRule);
        }
        public string FilterName { get; set; }
        public NetworkFilterPolicy FilterPolicy { get; set; }
        public IPVersion FilterIPAddressFamily { get; set; }
        /// <summary>
        /// These setters swap the list reference itself, so a list passed in stays shared with
        /// whoever passed it, such as the builder.
        /// </summary>
        public List<NetworkInterface> NetworkInterfaceConditions { get { return _networkInterfaceConditions; } set { _networkInterfaceConditions = value; } }
        public List<ushort> PortConditions { get { return _portConditions; } set { _portConditions = value; } }
        public List<ApplicationFilterRule> ApplicationConditions { get { return _applicationConditions; } set { _applicationConditions = value; } }
        public List<IPAddressFilterRule> IPAddressConditions { get { return _ipAddressConditions; } set { _ipAddressConditions = value; } }
        /// <summary>
        /// A value of 0 means unset; FFPSharp then uses 5 for allow and 2 for deny.
        /// </summary>
        public byte FilterWeight { get; set; }
    }
}
