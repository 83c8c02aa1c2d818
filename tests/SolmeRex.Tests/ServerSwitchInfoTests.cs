/*
 * Builds a ServerSwitchInfo from cities holding Open and PPTP server prefixes and checks its
 * lookups by country, city, server type and prefix.
 */
using System.Collections.Generic;
using Xunit;

namespace SolmeRex.Tests
{
    public class ServerSwitchInfoTests
    {
        private static City City(string name, string country, string[] open, string[] pptp)
        {
            var city = new City { name = name, country = country };
            // Each prefix becomes a ServerInfo in the city's Open or PPTP list.
            foreach (var prefix in open) city.Servers.OpenServers.Add(new ServerInfo { Prefix = prefix });
            foreach (var prefix in pptp) city.Servers.PPTPServers.Add(new ServerInfo { Prefix = prefix });
            return city;
        }

        [Fact]
        public void QueriesOnNetworksMadeFromCities()
        {
            var info = new ServerSwitchInfo(new List<City>
            {
                City("Oslo", "Norway", new[] { "no1", "no2" }, new[] { "no-p1" }),
                City("Bergen", "Norway", new[] { "no3" }, new string[0]),
                City("Stockholm", "Sweden", new string[0], new string[0])
            });

            // Sweden is left out because Stockholm has no servers; the city and network lists
            // start with All and keep input order.
            Assert.Equal(new[] { "Norway" }, info.GetCountries());
            Assert.Equal(new[] { "All", "Oslo", "Bergen" }, info.GetCitiesFromCountry("Norway"));
            // Oslo's networks list its Open prefixes before its PPTP one.
            Assert.Equal(new[] { "All", "no1", "no2", "no-p1" }, info.GetNetworksFromCity("Oslo"));
            Assert.Equal(new[] { "Open", "PPTP" }, info.GetServerTypes());
            // A prefix from a PPTP list is flagged pptp; an unknown prefix gives null.
            Assert.True(info.GetServerFromPrefix("no-p1").pptp);
            Assert.Null(info.GetServerFromPrefix("se1"));
        }
    }
}
