/*
 * Describes one route as an address, a prefix length and whether its traffic goes through the
 * tunnel.
 */
using System;

namespace SolmeRex
{
    class Route
    {
        public string Ip;
        public int Mask;
        public bool Tunnel;

        public Route(string ip, int mask, bool tunnel)
        {
            this.Ip = ip;
            this.Mask = mask;
            this.Tunnel = tunnel;
        }

        override public string ToString()
        {
            return String.Format("{0}/{1} --> {2}", this.Ip, this.Mask, this.Tunnel ? "Tunnel" : "Direct");
        }
    }
}
