/*
 * Types that Newtonsoft fills from JSON for a city list: each City holds a name, a country and a
 * CityServers, which keeps separate lists of open and PPTP ServerInfo entries, each with a prefix
 * and a primary address.
 */
#region

using System.Collections.Generic;

using Newtonsoft.Json;

#endregion

namespace SolmeRex
{
    public class City
    {
        [JsonProperty("name")]
        public string name;
        [JsonProperty("country")]
        public string country;
        [JsonProperty("servers")]
        public CityServers Servers = new CityServers();

        public override string ToString()
        {
            // A null part prints as empty, so country "DE" with a null name gives "DE - ".
            return $"{country} - {name}";
        }
    }

    public class ServerInfo
    {
        [JsonProperty("prefix")]
        public string Prefix;
        [JsonProperty("primary")]
        public string PrimaryIP;
    }

    public class CityServers
    {
        [JsonProperty("open")]
        public List<ServerInfo> OpenServers = new List<ServerInfo>();
        [JsonProperty("pptp")]
        public List<ServerInfo> PPTPServers = new List<ServerInfo>();
    }
}
