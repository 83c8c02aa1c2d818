/*
 * Holds the data shared by the concrete account types and derives a display name and a protocol
 * choice from it. PreferredProtocol does not use a field of this object: its getter and setter
 * read and write the global Settings.Instance.preferredProtocols map keyed by PackageID, so the
 * choice outlives this instance.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace SolmeRex.AccountInterfaces {
    public abstract class BaseAccount : IAccount {
        public int PackageID { get; set; }
        public string PackageType { get; set; }
        public int PackageTypeID { get; set; }
	    public string ServerAddress;
	    public string IPv4;
	    public string IPv6;
	    public bool SupportsIkev2;
        public string Comment;
        public string Username;
        public string Password;

        public string Name {
            get {
                StringBuilder ret = new StringBuilder();
                // The format indices are out of order, so PackageID prints second: type "Open", ID
                // 12, prefix "ab", city "X", country "Y" and comment "note" give "[Open] 12 ab -
                // X, Y (note)". CurrentCity must be set.
                ret.AppendFormat("[{0}] {4} {1} - {2}, {3} ", PackageType, Prefix, CurrentCity.name, CurrentCity.country, PackageID);
                if (!String.IsNullOrEmpty(Comment)) ret.AppendFormat("({0})", Comment);
                return ret.ToString();
            }
        }

        public string Prefix { get; set; }
        public City CurrentCity { get; set; }
        public List<City> Cities { get; set; }

        public virtual List<VPNProtocol> SupportedProtocols {
            get { return null; }
        }

        public virtual VPNProtocol PreferredProtocol {
            get {
                if (Settings.Instance.preferredProtocols.ContainsKey(PackageID)) {
                    VPNProtocol preferred = Settings.Instance.preferredProtocols[PackageID];
                    // A stored choice is used only if this account still lists it and it is not
                    // None.
                    if (SupportedProtocols.Contains(preferred) && preferred != VPNProtocol.None) return preferred;
                }
                // Otherwise IKEv2 wins when supported, else the last non-None entry of
                // SupportedProtocols; Last throws if there is no such entry.
                return SupportsIkev2 ? VPNProtocol.IKEv2 : SupportedProtocols.Last(x => x != VPNProtocol.None);
            }
            // Accounts that share a PackageID share this stored preference.
            set { Settings.Instance.preferredProtocols[PackageID] = value; }
        }
    }
}
