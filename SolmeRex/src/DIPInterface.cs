/*
 * Sends form-encoded POST requests to the nearest configured server and turns the JSON answer into
 * a type the caller chooses. Post returns a DIPResult in every case. On success it holds the
 * status and payload, on an HTTP error only the status, and on any other failure status 0 with no
 * payload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace SolmeRex
{
    public class DIPResult
    {
        /// <summary>
        /// The HTTP status, 0 when no answer came.
        /// </summary>
        public int StatusCode;

        public object Payload;
    }

    /// <summary>
    /// Talks to the account service: https://{best server}/api/{method}, form-encoded parameters,
    /// JSON answers.
    /// </summary>
    public class DIPInterface
    {
        private static DIPInterface _instance;

        public static DIPInterface Instance
        {
            get { return _instance ?? (_instance = new DIPInterface()); }
        }

        public string GetBestServer()
        {
            // Nearest means the smallest distance; an empty server list throws here, and Post
            // catches that as a status 0 result.
            return Settings.Instance.Servers.OrderBy(x => x.distance).First().address;
        }

        public DIPResult Post(string method, Dictionary<string, object> parameters, Type type, int timeoutSeconds)
        {
            var result = new DIPResult();
            // For example, {email: a b, id: 5} gives email=a%20b&id=5; the invariant culture
            // writes a number such as 1.5 with a dot.
            var body = string.Join("&", parameters.Select(x => Uri.EscapeDataString(x.Key) + "=" +
                Uri.EscapeDataString(Convert.ToString(x.Value, CultureInfo.InvariantCulture) ?? "")));

            try
            {
                var request = (HttpWebRequest)WebRequest.Create($"https://{GetBestServer()}/api/{method}");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // Both limits are in milliseconds, so 30 seconds becomes 30000.
                request.Timeout = request.ReadWriteTimeout = timeoutSeconds * 1000;

                var data = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    result.StatusCode = (int)response.StatusCode;
                    result.Payload = JsonConvert.DeserializeObject(reader.ReadToEnd(), type);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                // A 4xx or 5xx answer arrives as a WebException; its status is kept and Payload
                // stays null.
                result.StatusCode = (int)((HttpWebResponse)e.Response).StatusCode;
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
