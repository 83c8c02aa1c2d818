/*
 * Groups servers under a network prefix with its city and country, and picks a server for a given
 * connection type.
 */
using System.Collections.Generic;

namespace SolmeRex
{
    public class Network
    {
        public string city;
        public string country;
        public string prefix;
        public List<Server> servers = new List<Server>();

        public Network(string prefix, string city, string country)
        {
            this.prefix = prefix;
            this.city = city;
            this.country = country;
        }

        public void AddServer(Server server)
        {
            servers.Add(server);
        }

        /// <summary>
        /// Returns the first server, in insertion order, that is available and whose pptp flag
        /// equals the argument; returns null when none matches, including when the list is empty.
        /// </summary>
        public Server GetBestServer(bool pptp)
        {
            foreach (Server server in servers)
            {
                if (server.available && server.pptp == pptp)
                {
                    return server;
                }
            }
            return null;
        }
    }
}
