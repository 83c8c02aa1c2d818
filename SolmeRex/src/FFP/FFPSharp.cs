/*
 * Wraps an FFPManager so callers can manage firewall filters by name, with every use of the
 * manager serialized on one lock. The constructor installs the engine at a fixed sublayer weight
 * and throws if that fails. AddFilter and RemoveFilter first convert a NetworkFilter into an
 * FFPFilter, then under the lock either add it only when no current filter has that name or remove
 * every current filter with that name. Dispose clears filters, removes the engine and disposes the
 * manager, then drops the reference so ClearFilters and a repeated Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace SolmeRex.FFP
{
    public class FFPSharp : IDisposable
    {
        /// <summary>
        /// Passed to InstallEngine as the sublayer weight; it has the same value as
        /// WFPConstants.SUBLAYER_DEFAULT_WEIGHT.
        /// </summary>
        private const int FFP_ENGINE_SUBLAYER_WEIGHT = 0x00000800;
        /// <summary>
        /// Default weights used when a NetworkFilter's FilterWeight is 0: deny filters get 2 and
        /// allow filters get 5.
        /// </summary>
        private const byte FFP_DENY_FILTER_WEIGHT = 2;
        private const byte FFP_ALLOW_FILTER_WEIGHT = 5;
        private FFPManager _ffpManager;
        /// <summary>
        /// Dispose, ClearFilters and UpdateFilters all take this lock, so adding, removing,
        /// clearing and teardown never interleave.
        /// </summary>
        private object _operationalLock;
        

        public FFPSharp(string sessionName, string providerName, string sublayerName)
        {
            _operationalLock = new object();
            _ffpManager = new FFPManager(sessionName, providerName, sublayerName);
            if (!_ffpManager.InstallEngine(FFP_ENGINE_SUBLAYER_WEIGHT))
                throw new Exception("Unable to install the firewall engine.");
        }

        


        public void Dispose()
        {
            lock (_operationalLock)
            {
                // Filters are cleared and the engine removed while the manager is still alive;
                // only after that is it disposed.
                _ffpManager?.ClearFilters();
                _ffpManager?.RemoveEngine();
                // The engine handle is closed here, and a second Dispose finds nothing to do.
                _ffpManager?.Dispose();
                _ffpManager = null;
            }
            
        }
        public void ClearFilters()
        {
            lock (_operationalLock)
            {
                _ffpManager?.ClearFilters();
            }
            

        }
        /// <summary>
        /// Conversion runs outside the lock, and only the lookup and change of the manager's list
        /// is serialized. A filter whose name is already present is ignored, even if its conditions
        /// differ.
        /// </summary>
        public void AddFilter(NetworkFilter networkFilter)
        {
            
            var ffpFilter = ConvertNetworkFilterToFFPFilter(networkFilter);
            UpdateFilters(ffpFilter, FilterListAction.Add);
        }
        /// <summary>
        /// Removes every current filter with a matching name, whatever its conditions; a name with
        /// no match changes nothing.
        /// </summary>
        public void RemoveFilter(NetworkFilter networkFilter)
        {
            var ffpFilter = ConvertNetworkFilterToFFPFilter(networkFilter);
            UpdateFilters(ffpFilter, FilterListAction.Remove);
        }

        /// <summary>
        /// Convertește o structură de tip NetworkFilter într-o structură de tip FFPFilter
        /// </summary>
        private FFPFilter ConvertNetworkFilterToFFPFilter(NetworkFilter networkFilter)
        {
            FFPFilter ffpFilter = null;
            // A weight of 0 means unset and takes the policy default, and any other weight is used
            // as given. For example, a Deny filter with weight 0 gets 2, while one with weight 7
            // keeps 7. The preset filters never set a weight, so they always get these defaults.
            if (networkFilter.FilterPolicy == NetworkFilterPolicy.Allow)
            {
                ffpFilter = new FFPFilter(networkFilter.FilterName,
                FFPFilter.FilterAction.Allow, networkFilter.FilterWeight == 0 ? FFP_ALLOW_FILTER_WEIGHT : networkFilter.FilterWeight);
            }
            else
            {
                ffpFilter = new FFPFilter(networkFilter.FilterName,
                                FFPFilter.FilterAction.Deny, networkFilter.FilterWeight == 0 ? FFP_DENY_FILTER_WEIGHT : networkFilter.FilterWeight);
            }

            // Any family other than IPv4 is treated as IPv6.
            ffpFilter.IPVersion = networkFilter.FilterIPAddressFamily == IPVersion.IPv4 ? FFPFilter.FilterIPVersion.IPv4 : FFPFilter.FilterIPVersion.IPv6;

            foreach(var ipAddressRule in networkFilter.IPAddressConditions)
            {

                // A rule is used only when its address matches the filter's family; other rules
                // are skipped without error. An IPv4 address here must come from an
                // IPv4AddressFilterRule, or the cast throws.
                if(networkFilter.FilterIPAddressFamily == IPVersion.IPv4 && ipAddressRule.IPAddress?.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ffpFilter.AddIPv4DestinationCondition(ipAddressRule.IPAddress, ((IPv4AddressFilterRule)ipAddressRule).Subnet);
                }
                else if(networkFilter.FilterIPAddressFamily == IPVersion.IPv6 && (ipAddressRule.IPAddress is null || ipAddressRule.IPAddress?.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6))
                {
                    // A null address is accepted only on this IPv6 path; the IPv6 all-address
                    // presets use it with prefix 0.
                    ffpFilter.AddIPv6DestinationCondition(ipAddressRule.IPAddress, ((IPv6AddressFilterRule)ipAddressRule).Prefix);
                }
            }

            foreach(var appCondition in networkFilter.ApplicationConditions)
            {
                // Each application rule is handed over as its ToString text.
                ffpFilter.AddApplicationCondition(appCondition.ToString());
            }

            foreach(var port in networkFilter.PortConditions)
            {
                ffpFilter.AddPortCondition(port);
            }

            foreach(var networkInterface in networkFilter.NetworkInterfaceConditions)
            {
                ffpFilter.AddInterfaceCondition(networkInterface);
            }

            return ffpFilter;
        }
                    
        /// <summary>
        /// Identity is the filter name alone; conditions, policy and weight are not compared.
        /// </summary>
        private void UpdateFilters(FFPFilter filter, FilterListAction filterListAction)
        {
            
            lock (_operationalLock)
            {

                // Collects every current filter with this name, so a removal deletes all filters
                // that share it.
                var existingFilters = _ffpManager?.CurrentFilters?.Where(x => x.Name == filter.Name).ToList();
                if (filterListAction == FilterListAction.Add)
                {
                    // Skipping the add when the name exists keeps each name unique among filters
                    // added through this method.
                    if (existingFilters.Count == 0)
                    {
                        _ffpManager.AddFilter(filter);
                    }

                }
                else
                {
                    if (existingFilters.Count > 0)
                    {
                        _ffpManager.RemoveFilterList(existingFilters);
                    }
                }
            }
        }
        private enum FilterListAction
        {
            Add,
            Remove
        }
    }
}
