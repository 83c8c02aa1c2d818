using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using SolmeRex.FFP;
using SolmeRex.FFP.Exceptions;
using SolmeRex.FFP.Filters.IPv4;
using SolmeRex.FFP.Filters.IPv6;
using Xunit;

namespace SolmeRex.Tests
{
    /// <summary>
    /// FFPSharp on the Windows Filtering Platform stand-in, read back from the lines it writes.
    /// </summary>
    public class FirewallTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file empty, so ReadAllLines works even before anything is
        /// logged.
        /// </summary>
        private readonly string _log = Path.GetTempFileName();

        public FirewallTests()
        {
            Environment.SetEnvironmentVariable("FWP_STANDIN_LOG", _log);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FWP_STANDIN_LOG", null);
        }

        /// <summary>
        /// The filters in the engine now: each added line whose id has not been deleted.
        /// </summary>
        private List<string> EngineFilters()
        {
            // Each log line has the action as its second word and the filter id as its fourth,
            // followed by the filter description. A line whose second word is "add" records the
            // description under its id, and any other line counts as a delete. A duplicate id
            // makes Add throw, and a delete of an unknown id fails the assertion.
            var filters = new Dictionary<string, string>();
            foreach (var words in File.ReadAllLines(_log).Select(x => x.Split(' ')))
            {
                if (words[1] == "add") filters.Add(words[3], string.Join(" ", words.Skip(4)));
                else Assert.True(filters.Remove(words[3]));
            }
            return filters.Values.ToList();
        }

        private static NetworkFilterBuilder Complete()
        {
            return new NetworkFilterBuilder().SetFilterName("Test").SetFilterPolicy(NetworkFilterPolicy.Deny)
                .SetFilterIPAddressFamily(IPVersion.IPv4).AddPortCondition(53);
        }

        [Fact]
        public void FiltersAreAddedOnceAndRemovedByName()
        {
            using (var firewall = new FFPSharp("Tests", "Tests", "Tests"))
            {
                firewall.AddFilter(new IPv4DnsAllowFilter());
                firewall.AddFilter(new IPv4DnsAllowFilter());
                firewall.AddFilter(new IPv4DnsDenyFilter());

                // Two adds of the same filter still give three entries, one per layer, so the
                // second add created nothing. Allow maps to permit with weight 5, and Deny to
                // block with weight 2.
                Assert.Equal(3, EngineFilters().Count(x => x.StartsWith("name=IPv4-DNS-Allow-Filter ") && x.EndsWith("action=permit weight=5 conditions=1")));
                Assert.Equal(3, EngineFilters().Count(x => x.StartsWith("name=IPv4-DNS-Deny-Filter ") && x.EndsWith("action=block weight=2 conditions=1")));

                // A new instance removes the added filter from every layer, so removal matches by
                // name, not by object.
                firewall.RemoveFilter(new IPv4DnsAllowFilter());

                Assert.All(EngineFilters(), x => Assert.StartsWith("name=IPv4-DNS-Deny-Filter ", x));
            }
        }

        [Fact]
        public void ClearFiltersAndDisposeLeaveTheEngineEmpty()
        {
            var firewall = new FFPSharp("Tests", "Tests", "Tests");
            firewall.AddFilter(new IPv4LoopbackAllowFilter());
            firewall.AddFilter(new IPv4DhcpDenyFilter());

            // ClearFilters empties the engine. Dispose also removes filters added after a clear.
            firewall.ClearFilters();
            Assert.Empty(EngineFilters());

            firewall.AddFilter(new IPv4LoopbackAllowFilter());
            firewall.Dispose();
            Assert.Empty(EngineFilters());
        }

        [Fact]
        public void AnAddressRuleOfTheOtherFamilyIsSkipped()
        {
            using (var firewall = new FFPSharp("Tests", "Tests", "Tests"))
            {
                // The IPv6 rule is dropped from an IPv4 filter, leaving only the port condition.
                firewall.AddFilter(Complete().AddIPv6AddressCondition(new IPv6AddressFilterRule(IPAddress.IPv6Loopback, 128)).GetResult());

                Assert.All(EngineFilters(), x => Assert.EndsWith("conditions=1", x));
            }
        }

        [Fact]
        public void BuilderNeedsNamePolicyFamilyAndACondition()
        {
            // A filter is complete with a name, a policy, an address family and one condition. A
            // missing name, policy or family makes GetResult throw, and no condition makes IsValid
            // false.
            Assert.True(Complete().IsValid());
            Assert.Throws<InvalidNetworkFilterException>(() => Complete().SetFilterName("").GetResult());
            Assert.Throws<InvalidNetworkFilterException>(() => new NetworkFilterBuilder().SetFilterName("Test")
                .SetFilterIPAddressFamily(IPVersion.IPv4).AddPortCondition(53).GetResult());
            Assert.Throws<InvalidNetworkFilterException>(() => new NetworkFilterBuilder().SetFilterName("Test")
                .SetFilterPolicy(NetworkFilterPolicy.Allow).AddPortCondition(53).GetResult());
            Assert.False(new NetworkFilterBuilder().SetFilterName("Test").SetFilterPolicy(NetworkFilterPolicy.Allow)
                .SetFilterIPAddressFamily(IPVersion.IPv4).IsValid());
        }

        [Fact]
        public void BuilderWeightsDefaultByPolicyAndAnExplicitOneIsKept()
        {
            // Without SetFilterWeight, Deny gives 2 and Allow gives 5. An explicit 9 survives even
            // with the Deny policy already set.
            Assert.Equal(2, Complete().GetResult().FilterWeight);
            Assert.Equal(5, Complete().SetFilterPolicy(NetworkFilterPolicy.Allow).GetResult().FilterWeight);
            Assert.Equal(9, Complete().SetFilterWeight(9).GetResult().FilterWeight);
        }

        [Fact]
        public void AFilterTakesAtMost32Conditions()
        {
            var filter = new FFPFilter("Test", FFPFilter.FilterAction.Deny, 2);
            // Thirty-two conditions are accepted. Assert.Throws needs the thirty-third to throw
            // exactly Exception, not a subclass.
            for (var i = 0; i < 32; i++) filter.AddPortCondition(53);

            Assert.Throws<Exception>(() => filter.AddPortCondition(53));
        }

        [Fact]
        public void AConditionValueOutlivesACollection()
        {
            var filter = new FFPFilter("Test", FFPFilter.FilterAction.Deny, 2);
            filter.AddPortRangeCondition(1000, 2000);
            // Forcing a collection and finalizers before the read-back shows that the native
            // condition memory is not freed by garbage collection while the filter is alive.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Follows the native pointers from the filter's condition array to its range value and
            // reads the two 16-bit bounds.
            var condition = (FWPM_FILTER_CONDITION0)Marshal.PtrToStructure(filter.GetNativeFilter().filterCondition, typeof(FWPM_FILTER_CONDITION0));
            var range = (FWP_RANGE0)Marshal.PtrToStructure(condition.conditionValue.Union.rangeValue, typeof(FWP_RANGE0));
            Assert.Equal(1000, range.valueLow.Union.uint16);
            Assert.Equal(2000, range.valueHigh.Union.uint16);
        }

        [Fact]
        public void DhcpV6FiltersMatchTheDhcpV6Ports()
        {
            // Assert.Equal compares arrays element by element, so the order 547, 546 matters.
            Assert.Equal(new ushort[] { 547, 546 }, new IPv6DhcpAllowFilter().PortConditions);
            Assert.Equal(new ushort[] { 547, 546 }, new IPv6DhcpDenyFilter().PortConditions);
        }

        [Fact]
        public void NetLuidFieldsAndNativeGuids()
        {
            // NET_LUID packs 24 reserved bits, then a 24-bit NetLuidIndex at bit 24, then a 16-bit
            // IfType at bit 48. So 0x0006000001000000 splits into index 1 and type 6.
            var luid = new NET_LUID { Value = 0x0006000001000000 };
            Assert.Equal(1UL, luid.Info.NetLuidIndex);
            Assert.Equal(6UL, luid.Info.IfType);

            luid = new NET_LUID();
            // Going the other way, index 2 and type 24 (0x18) pack into 0x0018000002000000.
            luid.Info.NetLuidIndex = 2;
            luid.Info.IfType = 24;
            Assert.Equal(0x0018000002000000UL, luid.Value);

            var guid = WFPGuids.ToGUID(WFPGuids.FWPM_LAYER_ALE_AUTH_RECV_ACCEPT_V4);
            // The native GUID splits into a 32-bit Data1, two 16-bit groups and eight Data4 bytes
            // in order.
            Assert.Equal(0xe1cd9fe7, guid.Data1);
            Assert.Equal(0xf4b5, guid.Data2);
            Assert.Equal(0x4273, guid.Data3);
            Assert.Equal(new byte[] { 0x96, 0xc0, 0x59, 0x2e, 0x48, 0x7b, 0x86, 0x50 }, guid.Data4);
        }
    }
}
