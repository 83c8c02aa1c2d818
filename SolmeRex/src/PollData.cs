/*
 * Carries the server's poll response, mapped from JSON by the JsonProperty names: location and IP
 * fields, flag image fields, a hash, account data, news and a logout flag.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Newtonsoft.Json;
using CrashReporter;
using CommandLine;
using Microsoft.Win32;
using System.Management;
using Microsoft.Win32.TaskScheduler;
using System.Windows;

namespace SolmeRex
{
    public class PollData        // Poll Data is returned from the server, and parsed using JSON
    {
        [JsonProperty("country_code")]
        public string country_code;

        [JsonProperty("city")]
        public string city;

        [JsonProperty("ip")]
        public string ip;

        [JsonProperty("country_name")]
        public string country_name;

        [JsonProperty("hash")]
        public string hash;

        [JsonProperty("flag_16")]
        public string flag_16;

        [JsonProperty("flag_32")]
        public string flag_32;

        /// <summary>
        /// Nested objects are deserialized into Account and News, and they stay null if the
        /// response leaves them out.
        /// </summary>
        [JsonProperty("user")]
        public Account user;

        [JsonProperty("news")]
        public News news;

        [JsonProperty("logout")]
        public bool logout;
    }
}
