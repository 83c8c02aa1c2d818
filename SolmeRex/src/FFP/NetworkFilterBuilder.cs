/*
 * Fluent builder for NetworkFilter: each setter stores a value and returns the same builder, and
 * GetResult validates and assembles the filter. A valid filter needs a non-empty name, a policy,
 * an IP family and at least one condition of any kind. If no weight was set, validation fills in 2
 * for deny or 5 for allow. GetResult throws InvalidNetworkFilterException on failure; otherwise it
 * hands the builder's own lists to the new filter.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using SolmeRex.FFP.Exceptions;

namespace SolmeRex.FFP
{
    public class NetworkFilterBuilder
    {
        private string _filterName = string.Empty;
        /// <summary>
        /// Nullable so that IsValid can tell a value never set from the enum's default value.
        /// </summary>
        private NetworkFilterPolicy? _filterPolicy = null;
        private IPVersion? _filterIPAddressFamily = null;
        private List<NetworkInterface> _networkInterfaceConditions = new List<NetworkInterface>();
        private List<ushort> _portConditions = new List<ushort>();
        private List<ApplicationFilterRule> _applicationConditions = new List<ApplicationFilterRule>();
        private List<IPAddressFilterRule> _ipAddressConditions = new List<IPAddressFilterRule>();
        /// <summary>
        /// Null until SetFilterWeight or a successful IsValid sets it; GetResult reads Value only
        /// after IsValid has ensured it is non-null.
        /// </summary>
        private byte? _filterWeight;
        private const byte FFP_DENY_FILTER_WEIGHT = 2;
        private const byte FFP_ALLOW_FILTER_WEIGHT = 5;

        public NetworkFilterBuilder SetFilterName(string filterName)
        {
            this._filterName = filterName;
            return this;
        }

        public NetworkFilterBuilder AddNetworkInterfaceCondition(NetworkInterface networkInterface)
        {
            this._networkInterfaceConditions.Add(networkInterface);
            return this;
        }

        public NetworkFilterBuilder AddPortCondition(ushort port)
        {
            this._portConditions.Add(port);
            return this;
        }

        public NetworkFilterBuilder AddApplicationCondition(ApplicationFilterRule applicationFilterRule)
        {
            this._applicationConditions.Add(applicationFilterRule);
            return this;
        }

        public NetworkFilterBuilder AddIPv4AddressCondition(IPv4AddressFilterRule ipAddressFilterRule)
        {
            this._ipAddressConditions.Add(ipAddressFilterRule);
            return this;
        }
        public NetworkFilterBuilder AddIPv6AddressCondition(IPv6AddressFilterRule ipAddressFilterRule)
        {
            this._ipAddressConditions.Add(ipAddressFilterRule);
            return this;
        }

        public NetworkFilterBuilder SetFilterPolicy(NetworkFilterPolicy networkFilterPolicy)
        {
            this._filterPolicy = networkFilterPolicy;
            return this;
        }

        /// <summary>
        /// An explicit 0 is stored as given, but FFPSharp treats 0 as unset and substitutes its own
        /// default.
        /// </summary>
        public NetworkFilterBuilder SetFilterWeight(byte filterWeight)
        {
            this._filterWeight = filterWeight;
            return this;
        }

        public NetworkFilterBuilder SetFilterIPAddressFamily(IPVersion filterIpAddressFamily)
        {
            this._filterIPAddressFamily = filterIpAddressFamily;
            return this;
        }
        /// <summary>
        /// Validation also writes: on success with no weight set it stores the policy default, and
        /// a later SetFilterWeight still overrides that.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(_filterName))
            {
                return false;
            }
            if (_filterPolicy == null || _filterIPAddressFamily == null)
            {
                return false;
            }
            // The lists come from the field initializers and are never replaced, so a filter
            // passes this check when any one list is non-empty. For example, name, policy and
            // family set plus AddPortCondition(53) alone is valid.
            if(_ipAddressConditions?.Count == 0 && _networkInterfaceConditions?.Count == 0 && _applicationConditions?.Count == 0 && _portConditions?.Count == 0)
            {
                return false;
            }
            if(_filterWeight == null)
            {
                // For example, SetFilterPolicy(Deny) without SetFilterWeight gives weight 2, and
                // Allow gives 5.
                _filterWeight = _filterPolicy == NetworkFilterPolicy.Deny ? FFP_DENY_FILTER_WEIGHT : FFP_ALLOW_FILTER_WEIGHT;
            }

            return true;
        }

        public NetworkFilter GetResult()
        {
            if (IsValid() == false)
            {
                throw new InvalidNetworkFilterException();
            }

            // The filter receives the builder's list instances rather than copies. Conditions
            // added to this builder after GetResult therefore also appear in the returned filter,
            // and two GetResult calls yield filters that share the same lists.
            var networkFilter = new NetworkFilter
            {
                FilterName = this._filterName,
                FilterWeight = _filterWeight.Value,
                FilterIPAddressFamily = this._filterIPAddressFamily.Value,
                FilterPolicy = this._filterPolicy.Value,
                ApplicationConditions = this._applicationConditions,
                IPAddressConditions = this._ipAddressConditions,
                NetworkInterfaceConditions = this._networkInterfaceConditions,
                PortConditions = this._portConditions
            };
            return networkFilter;
        }
    }
}
