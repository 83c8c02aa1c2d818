/*
 * Holds one favorite server entry, mapped to JSON by the JsonProperty names, with address,
 * distance and coordinates.
 */
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Newtonsoft.Json;
using CrashReporter;

namespace SolmeRex
{
    public class DipServer      // DipServer used for favorites.
    {
        [JsonProperty("address")]
        public string address;

        [JsonProperty("distance")]
        public float distance;

        [JsonProperty("latitude")]
        public float latitude;

        [JsonProperty("longitude")]
        public float longitude;

        /// <summary>
        /// Latitude and longitude default to zero when only address and distance are known.
        /// </summary>
        public DipServer(string _address, float _distance, float _latitude = 0, float _longitude = 0)
        {
            address = _address;
            distance = _distance;
            latitude = _latitude;
            longitude = _longitude;
        }
    }
}
