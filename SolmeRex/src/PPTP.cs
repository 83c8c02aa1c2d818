/*
 * Holds the login and server details parsed from JSON and turns them into a PPTPAccount through
 * Generate. Generate copies the fields across and picks the current city by matching the city name
 * against the parsed cities list. When no entry matches, it adds a new City built from city and
 * country, so the account always ends with a current city. IKEv2 support is set only when the JSON
 * flag is true and the system is not Windows XP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Newtonsoft.Json;
using CrashReporter;
using Common;
using CommandLine;
using Microsoft.Win32;
using System.Management;

namespace SolmeRex
{
    public class Pptp             // PPTP Object, used for login data and selected server details
    {
        [JsonProperty("active")]
        public bool active;

        [JsonProperty("assigned")]
        public string assigned;

        [JsonProperty("city")]
        public string city;

        [JsonProperty("country")]
        public string country;

        [JsonProperty("host")]
        public string host;

        [JsonProperty("id")]
        public int id;

        [JsonProperty("ip")]
        public string ip;

        [JsonProperty("ipv6")]
        public string ipv6;

        [JsonProperty("ipsec")]
        public string ipsec;

        [JsonProperty("notes")]
        public string notes;

        [JsonProperty("password")]
        public string password;

        [JsonProperty("plan_id")]
        public int plan_id;

        [JsonProperty("plan_name")]
        public string plan_name;

        [JsonProperty("prefix")]
        public string prefix;

        [JsonProperty("user")]
        public int user;

        [JsonProperty("username")]
        public string username;

        /// <summary>
        /// Both lists start empty, so Generate can search and extend cities even when the JSON
        /// leaves them out.
        /// </summary>
        [JsonProperty("dns")]
        private List<string> dns = new List<string>();

        [JsonProperty("cities")]
        private List<City> cities = new List<City>();

        [JsonProperty("is_ikev2")]
        public bool is_ikev2;

        public PPTPAccount Generate(bool shortNames)
        {
            PPTPAccount acct = new PPTPAccount();

            acct.PackageID = id;
            acct.ServerAddress = host;
            acct.IPv4 = ip;
            acct.IPv6 = ipv6;
            acct.Username = username;
            acct.Password = password;
            acct.secret = ipsec;
            acct.Prefix = prefix;
            // Matches by exact, case-sensitive name and yields null when no city has that name.
            acct.CurrentCity = cities.FirstOrDefault(x => x.name == this.city);
            acct.PackageType = plan_name;
            acct.PackageTypeID = plan_id;
            acct.Comment = notes;
            acct.Cities = cities;
            acct.SupportsIkev2 = !VersionUtilities.IsWindowsXP && is_ikev2;

            // Example: if city "Paris" is missing from cities, a new City named "Paris" with this
            // country is appended to acct.Cities and selected.
            if (acct.CurrentCity == null)
            {
                City c = new City();
                c.name = this.city;
                c.country = this.country;
                acct.Cities.Add(c);
                acct.CurrentCity = c;
            }

            return acct;

        }
    }
}
