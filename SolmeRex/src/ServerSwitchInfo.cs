/*
 * Flattens a set of cities into a list of Network entries, one per Open or PPTP server, and
 * answers lookups over that list. Each query method scans NetworkList in order and drops
 * duplicates as it goes, so results keep first-seen order. The city and network lists start with
 * an "All" entry. GetServerFromPrefix returns the first server with a matching prefix, and
 * CheckAccountAccess combines the kinds of server present into AccountType flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Newtonsoft.Json;
using CrashReporter;

namespace SolmeRex
{
    public class ServerSwitchInfo
    {
        /// <summary>
        /// These are flags so both kinds can be set at once: Pptp | Open is 0x03.
        /// </summary>
        [Flags]
        public enum AccountType
        {
            None = 0x00,
            Pptp = 0x01,
            Open = 0x02
        }

        public List<Network> NetworkList = new List<Network>();

        /// <summary>
        /// One Network per server of the cities, each with its one available server.
        /// </summary>
        public ServerSwitchInfo(IEnumerable<City> cities)
        {
            foreach (City city in cities)
            {
                // A city's Open servers come before its PPTP servers; each gets a Server with only
                // its prefix set and, for PPTP, pptp set as well.
                foreach (var server in city.Servers.OpenServers.Select(x => new Server { prefix = x.Prefix })
                    .Concat(city.Servers.PPTPServers.Select(x => new Server { prefix = x.Prefix, pptp = true })))
                {
                    server.available = true;
                    // Each server gets its own Network, so two servers sharing a prefix yield two
                    // entries in NetworkList.
                    Network network = new Network(server.prefix, city.name, city.country);
                    network.AddServer(server);
                    NetworkList.Add(network);
                }
            }
        }

        public List<string> GetCountries()
        {
            List<string> countries = new List<string>();

            foreach (Network n in NetworkList)
            {
                if (!countries.Contains(n.country))
                {
                    countries.Add(n.country);
                }
            }
            
            return countries;
        }

        public List<string> GetCitiesFromCountry(string country)
        {
            List<string> cities = new List<string>();
            // Because "All" is added first, a city literally named "All" would be skipped by the
            // Contains check.
            cities.Add("All");

            foreach (Network n in NetworkList)
            {
                if (!cities.Contains(n.city) && n.country == country)
                {
                    cities.Add(n.city);
                }
            }
            
            return cities; 

        }

        public List<string> GetNetworksFromCity(string city)
        {
            List<string> networks = new List<string>();
            networks.Add("All");

            foreach (Network n in NetworkList)
            {
                if (!networks.Contains(n.prefix) && n.city == city)
                {
                    networks.Add(n.prefix);
                }
            }

            return networks;

        }

        public List<string> GetServerTypes()
        {
            List<string> types = new List<string>();

            foreach (Network n in NetworkList)
            {
                foreach (Server x in n.servers)
                {
                    if (x.available)
                    {
                        // Example: networks holding an Open server and then a PPTP server give
                        // ["Open", "PPTP"]; servers marked unavailable are ignored.
                        if (!types.Contains(x.pptp ? "PPTP" : "Open"))
                        {
                            types.Add(x.pptp ? "PPTP" : "Open");
                        }
                    }
                }
            }
           
            return types;
        }

        public Server GetServerFromPrefix(string server)
        {
            foreach (Network n in NetworkList)
            {
                foreach (Server x in n.servers)
                {
                    if (x.prefix == server)
                    {
                        return x;
                    }
                }
            }

            // Returns null when no server in any network has this prefix; the comparison is exact.
            return null;
        }

        private AccountType CheckAccountAccess()
        {
            AccountType ret = AccountType.None;

            foreach (Network n in NetworkList)
            {
                foreach (Server x in n.servers)
                {
                    if (x.pptp)
                    {
                        // Example: one PPTP server and one Open server give Pptp | Open, and an
                        // empty NetworkList gives None.
                        ret |= AccountType.Pptp;
                    }
                    else
                    {
                        ret |= AccountType.Open;
                    }
                }
            }

            return ret;
        }
    }
}
