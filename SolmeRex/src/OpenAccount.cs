/*
 * Holds an account's OpenVPN connection settings and decides which protocols the account offers
 * and which one to use. The chosen protocol is read from and written to the shared Settings, keyed
 * by PackageID.
 */
using System.Collections.Generic;
using System.Linq;
using SolmeRex.AccountInterfaces;

namespace SolmeRex
{
    public class OpenAccount : BaseAccount, IAccount
    {
        private readonly Settings _settings = Settings.Instance;
        public string Assigned;
        public string Auth;
        public string Ca;
        public List<City> cities;
        public string Cert;
        public string Cipher;
        public string Config;
        public int ConfPort;
        public int Fragment;
        public string Hash;
        public string IpsecHostname;
        public string Key;
        public int Mss;
        public string ProxyIp;
        public int ProxyPort;
        public bool ProxySupport;
        public string Scramble;
        public string ScrambleWord;
        public string ServerIp;
        public string Tls;
        public int TunMtu;
        public string Type;
        public bool Udp;

        /// <summary>
        /// Always returns three entries: TCP, UDP, and then OpenVPN_Proxy when ProxyIp is set, or
        /// None when ProxyIp is null or empty.
        /// </summary>
        public override List<VPNProtocol> SupportedProtocols
        {
            get
            {
                var protocols = new List<VPNProtocol> {VPNProtocol.OpenVPN_TCP, VPNProtocol.OpenVPN_UDP};
                protocols.Add(string.IsNullOrEmpty(ProxyIp) ? VPNProtocol.None : VPNProtocol.OpenVPN_Proxy);

                return protocols;
            }
        }

        /// <summary>
        /// A stored preference is used only if PackageTypeID is 131, the preference is neither TCP
        /// nor UDP, it appears in SupportedProtocols and it is not None. For example, a stored
        /// OpenVPN_Proxy with no ProxyIp is rejected, and the Udp flag then picks UDP or TCP. A
        /// stored TCP is also ignored in favour of the Udp flag.
        /// </summary>
        public override VPNProtocol PreferredProtocol
        {
            get
            {
                if (_settings.preferredProtocols != null && _settings.preferredProtocols.ContainsKey(PackageID))
                {
                    var pref = _settings.preferredProtocols[PackageID];
                    if ((pref != VPNProtocol.OpenVPN_TCP && pref != VPNProtocol.OpenVPN_UDP && PackageTypeID == 131) &&
                        SupportedProtocols.Contains(pref) && pref != VPNProtocol.None)
                    {
                        return pref;
                    }
                }

                return Udp ? VPNProtocol.OpenVPN_UDP : VPNProtocol.OpenVPN_TCP;
            }
            set { _settings.preferredProtocols[PackageID] = value; }
        }

        /// <summary>
        /// Depends only on the Udp flag, not on PreferredProtocol.
        /// </summary>
        public string GetProtoString()
        {
            return Udp ? "udp" : "tcp";
        }


    }
}
