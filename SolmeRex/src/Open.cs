/*
 * Account record that Newtonsoft reads from JSON and Generate turns into an OpenAccount. Generate
 * copies identifiers, plan and connection settings across, decodes the base64 ca, cert, key and
 * tls fields to ASCII text, and resolves the current city. Proxy data is filled in only when a
 * proxy address is present. Generate also changes this object: it sets tls_enabled, and it
 * replaces an empty cities list with one built from city and country. Clone makes a shallow copy,
 * so the cities list is shared between copies.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolmeRex
{
    public class Open : ICloneable
    {
        [JsonProperty("active")]
        public bool active;

        [JsonProperty("assigned")] public string assigned;

        [JsonProperty("auth")] public string auth;

        [JsonProperty("ca")] public string ca;

        [JsonProperty("cert")] public string cert;

        [JsonProperty("cipher")] public string cipher;

        /// <summary>
        /// Private, but still read from JSON through JsonProperty; it stays an empty list when the
        /// JSON has no "cities", so Generate can test Count.
        /// </summary>
        [JsonProperty("cities")]
        private List<City> cities = new List<City>();

        [JsonProperty("city")] public string city;

        [JsonProperty("country")] public string country;

        [JsonProperty("fragment")] public int fragment;

        [JsonProperty("id")] public int id;

        [JsonProperty("key")] public string key;

        [JsonProperty("mss")] public int mss;

        [JsonProperty("name")] public string name;

        [JsonProperty("notes")] public string notes;

        [JsonProperty("plan_id")] public int plan_id;

        [JsonProperty("plan_name")] public string plan_name;

        [JsonProperty("prefix")] public string prefix;

        [JsonProperty("udp")] public bool udp;

        [JsonProperty("remote")] public string remote;

        [JsonProperty("tls")] public string tls;

        [JsonProperty("tun_mtu")] public int tun_mtu;

        [JsonProperty("user")] public int user;

        [JsonProperty("proxy_ip")] public string proxy_ip;

        [JsonProperty("proxy_port")] public int proxy_port;

        [JsonProperty("port")] public int port;

        [JsonProperty("scramble")]
        public string scramble;

        [JsonProperty("scramble_word")]
        public string scramble_word;

        [JsonProperty("ipsec_hostname")]
        public string ipsec_hostname;

        [JsonProperty("ipsec_username")]
        public string ipsec_username;

        [JsonProperty("ikev2_password")]
        public string ikev2_password;

        [JsonProperty("shared_key")]
        public string shared_key;

        [JsonProperty("auth_user_pass")]
        public string auth_user_pass;

        [JsonProperty("is_ikev2")]
        public bool is_ikev2;

        /// <summary>
        /// Set by Generate to whether tls was present.
        /// </summary>
        public bool tls_enabled;

        public bool sharedip_server;

        /// <summary>
        /// True when auth_user_pass is non-empty; it is computed separately from the
        /// sharedip_server field above.
        /// </summary>
        public bool SharedIPServer => !string.IsNullOrEmpty(auth_user_pass);

        public override string ToString()
        {
            // Notes are added in parentheses; with null notes the result keeps a trailing space,
            // so id 7 gives "7 ".
            return $"{id} {(notes != null ? $"({notes})" : "")}";
        }

        public OpenAccount Generate(bool shortNames)
        {
            tls_enabled = tls != null;

            var convertedAccount = new OpenAccount();

            convertedAccount.PackageID = id;
            convertedAccount.PackageTypeID = plan_id;

            convertedAccount.Assigned = assigned;
            convertedAccount.Auth = auth;

            convertedAccount.Cipher = cipher;

            // Each of these four fields holds base64 text that is decoded to ASCII; a malformed
            // value makes Convert.FromBase64String throw FormatException out of Generate.
            if (ca != null)
            {
                convertedAccount.Ca =
                    Encoding.ASCII.GetString(Convert.FromBase64String(ca));
            }

            if (cert != null)
            {
                convertedAccount.Cert =
                    Encoding.ASCII.GetString(Convert.FromBase64String(cert));
            }

            if (key != null)
            {
                convertedAccount.Key =
                    Encoding.ASCII.GetString(Convert.FromBase64String(key));
            }

            if (tls != null)
            {
                convertedAccount.Tls =
                    Encoding.ASCII.GetString(Convert.FromBase64String(tls));
            }

            // With no cities from the server, a single city is built from the top-level city and
            // country, so the lookup below finds it by name.
            if (cities.Count == 0)
            {
                cities = new List<City>
                {
                    new City
                    {
                        country = country,
                        name = city
                    }
                };
            }


            // Matched by name only; two cities with the same name in different countries resolve
            // to the first one.
            convertedAccount.CurrentCity = cities.FirstOrDefault(x => x.name == city);

            convertedAccount.PackageType = plan_name;
            convertedAccount.Comment = notes;
            convertedAccount.Cities = cities;
            convertedAccount.SupportsIkev2 = is_ikev2;

            convertedAccount.Fragment = fragment;
            convertedAccount.Mss = mss;

            convertedAccount.Type = plan_name;
            convertedAccount.Comment = notes;

            convertedAccount.Prefix = prefix;
            convertedAccount.Udp = udp;

            convertedAccount.ServerAddress = remote;

            convertedAccount.TunMtu = tun_mtu;

            // Takes the second underscore-separated piece, so "ab_cd_ef" gives "cd"; a name
            // without "_" is used whole, and a null name throws here.
            convertedAccount.Username = name.Contains("_") ? name.Split('_')[1] : name;

            convertedAccount.Password = auth_user_pass;
            convertedAccount.IpsecHostname = ipsec_hostname;
            convertedAccount.ConfPort = port;

            // Proxy fields are copied only when there is a proxy address; a proxy_port on its own
            // leaves ProxySupport at its default.
            if (proxy_ip != null)
            {
                convertedAccount.ProxySupport = true;
                convertedAccount.ProxyIp = proxy_ip;
                convertedAccount.ProxyPort = proxy_port;
            }


            convertedAccount.Scramble = scramble;

            convertedAccount.ScrambleWord = scramble_word;


            convertedAccount.cities = cities;

            // Reached when the server sent cities but none is named city; a City built from the
            // top-level fields is added to Cities and made current.
            if (convertedAccount.CurrentCity == null)
            {
                City city = new City();

                city.name = this.city;
                city.country = country;

                convertedAccount.Cities.Add(city);
                convertedAccount.CurrentCity = city;
            }

            return convertedAccount;
        }

        /// <summary>
        /// MemberwiseClone copies field values only, so the clone and the original share the same
        /// cities list.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
