/*
 * Opens a firewall session and adds every filter type found by reflection in the filter
 * namespaces, plus three filters built with NetworkFilterBuilder. It then removes one predefined
 * filter and adds an existing one again. Leaving the using block disposes FFPSharp, and
 * FirewallTests shows that Dispose leaves no filters in the engine.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using SolmeRex.FFP;
using SolmeRex.FFP.Filters.IPv4;

// Example: firewall filters through FFPSharp. Each filter goes to the engine on three layers.
internal static class Program
{
    private static void Main()
    {
        using (var firewall = new FFPSharp("Example session", "Example provider", "Example sublayer"))
        {
            // Every type in these namespaces needs a public parameterless constructor and must
            // derive from NetworkFilter, or CreateInstance or the cast throws. Types with no
            // namespace give null and are skipped.
            foreach (var type in typeof(NetworkFilter).Assembly.GetTypes().Where(x => x.Namespace?.StartsWith("SolmeRex.FFP.Filters") == true))
            {
                Console.WriteLine("Adding " + type.Name);
                firewall.AddFilter((NetworkFilter)Activator.CreateInstance(type));
            }

            var addressAndPort = new NetworkFilterBuilder()
                .SetFilterName("Example-Address-Port-Deny-Filter")
                .SetFilterPolicy(NetworkFilterPolicy.Deny)
                .SetFilterIPAddressFamily(IPVersion.IPv4)
                .AddIPv4AddressCondition(new IPv4AddressFilterRule(IPAddress.Parse("10.8.0.0"), IPAddress.Parse("255.255.0.0")))
                .AddPortCondition(443)
                .GetResult();
            Console.WriteLine("Adding " + addressAndPort.FilterName);
            firewall.AddFilter(addressAndPort);

            Console.WriteLine("Adding Example-Application-Allow-Filter");
            // Allows IPv4 traffic for the executable at the entry assembly's path.
            firewall.AddFilter(new NetworkFilterBuilder()
                .SetFilterName("Example-Application-Allow-Filter")
                .SetFilterPolicy(NetworkFilterPolicy.Allow)
                .SetFilterIPAddressFamily(IPVersion.IPv4)
                .AddApplicationCondition(new ApplicationFilterRule(new Uri(Assembly.GetEntryAssembly().Location)))
                .GetResult());

            Console.WriteLine("Adding Example-Loopback-Interface-Allow-Filter");
            // First throws if the machine reports no loopback interface.
            firewall.AddFilter(new NetworkFilterBuilder()
                .SetFilterName("Example-Loopback-Interface-Allow-Filter")
                .SetFilterPolicy(NetworkFilterPolicy.Allow)
                .SetFilterIPAddressFamily(IPVersion.IPv4)
                .AddNetworkInterfaceCondition(NetworkInterface.GetAllNetworkInterfaces().First(x => x.NetworkInterfaceType == NetworkInterfaceType.Loopback))
                .GetResult());

            Console.WriteLine("Removing IPv4-DNS-Deny-Filter");
            // A new instance is enough because removal matches filters by name, as FirewallTests
            // checks.
            firewall.RemoveFilter(new IPv4DnsDenyFilter());

            Console.WriteLine("Adding " + addressAndPort.FilterName + " again");
            // This filter is still in the engine, and FirewallTests shows that a repeated add
            // creates no more entries.
            firewall.AddFilter(addressAndPort);

            Console.WriteLine("Disposing");
        }
    }
}
