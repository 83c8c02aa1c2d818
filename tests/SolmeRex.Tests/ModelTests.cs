/*
 * Checks the account model and the helpers that need no server: names built from package fields, a
 * preferred protocol that falls back when the stored choice is unsupported, Generate turning
 * service JSON into accounts, Settings defaults with saving and lazy loading, RPC packet round
 * trips, and lookup text. Preferred protocols live in the shared Settings.Instance keyed by
 * PackageID. The protocol tests therefore use their own IDs and remove them in finally. Two tests
 * write the settings file under the ApplicationData folder to control what Settings loads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SolmeRex.Actions;
using Xunit;

namespace SolmeRex.Tests
{
    /// <summary>
    /// The account model and the helpers that need no server.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// The file Settings is expected to load from and save to.
        /// </summary>
        private static readonly string SettingsFile =
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), ".pelrerex", "settings");

        private static City Oslo()
        {
            return new City { name = "Oslo", country = "Norway" };
        }

        [Fact]
        public void NameIsTypeIdPrefixCityAndTheComment()
        {
            var account = new PPTPAccount { PackageType = "VPN", PackageID = 12, Prefix = "ab", CurrentCity = Oslo() };
            // Format is [PackageType] PackageID Prefix - city, country, then a space and, when
            // set, the comment in parentheses; with no comment the name ends in that space.
            Assert.Equal("[VPN] 12 ab - Oslo, Norway ", account.Name);

            account.Comment = "home";
            Assert.Equal("[VPN] 12 ab - Oslo, Norway (home)", account.Name);
        }

        [Fact]
        public void PptpPreferredProtocol()
        {
            var account = new PPTPAccount { PackageID = 9001 };
            try
            {
                // With nothing stored for ID 9001, a PPTP account defaults to PPTP.
                Assert.Equal(VPNProtocol.PPTP, account.PreferredProtocol);

                account.PreferredProtocol = VPNProtocol.L2TP;
                Assert.Equal(VPNProtocol.L2TP, account.PreferredProtocol);

                // OpenVPN UDP is not among a PPTP account's protocols, so the getter falls back to
                // PPTP instead of returning the stored value.
                account.PreferredProtocol = VPNProtocol.OpenVPN_UDP;
                Assert.Equal(VPNProtocol.PPTP, account.PreferredProtocol);

                // None clears the choice; once IKEv2 support is on, IKEv2 is both supported and
                // the default.
                account.PreferredProtocol = VPNProtocol.None;
                account.SupportsIkev2 = true;
                Assert.Contains(VPNProtocol.IKEv2, account.SupportedProtocols);
                Assert.Equal(VPNProtocol.IKEv2, account.PreferredProtocol);
            }
            finally
            {
                // Setting PreferredProtocol stores into Settings.Instance.preferredProtocols under
                // PackageID, so the entry is removed before later tests read the shared settings.
                Settings.Instance.preferredProtocols.Remove(9001);
            }
        }

        [Fact]
        public void OpenPreferredAndSupportedProtocols()
        {
            var account = new OpenAccount { PackageID = 9002, PackageTypeID = 131, Udp = true };
            try
            {
                // PackageTypeID 131 with Udp on gives TCP, UDP and None, in that order.
                Assert.Equal(new[] { VPNProtocol.OpenVPN_TCP, VPNProtocol.OpenVPN_UDP, VPNProtocol.None }, account.SupportedProtocols.ToArray());
                // Proxy is not supported until ProxyIp is set, so the choice falls back to UDP.
                account.PreferredProtocol = VPNProtocol.OpenVPN_Proxy;
                Assert.Equal(VPNProtocol.OpenVPN_UDP, account.PreferredProtocol);

                account.ProxyIp = "10.0.0.9";
                Assert.Contains(VPNProtocol.OpenVPN_Proxy, account.SupportedProtocols);
                Assert.Equal(VPNProtocol.OpenVPN_Proxy, account.PreferredProtocol);

                // Turning Udp off drops UDP from the supported set, so the stored UDP choice falls
                // back to TCP.
                account.PreferredProtocol = VPNProtocol.OpenVPN_UDP;
                account.Udp = false;
                Assert.Equal(VPNProtocol.OpenVPN_TCP, account.PreferredProtocol);
            }
            finally
            {
                Settings.Instance.preferredProtocols.Remove(9002);
            }
        }

        [Fact]
        public void OpenGenerate()
        {
            var open = JsonConvert.DeserializeObject<Open>("{'id':5,'name':'user_alice','ca':'Y2E=','key':'a2V5','city':'Oslo','country':'Norway'," +
                "'cities':[{'name':'Bergen','country':'Norway'}],'proxy_ip':'10.0.0.9','proxy_port':8080,'udp':true,'port':1194}");

            var account = open.Generate(false);

            // Username drops the user_ part of name, and ca and key are converted, not copied,
            // into the asserted Ca and Key.
            Assert.Equal("alice", account.Username);
            Assert.Equal("ca", account.Ca);
            Assert.Equal("key", account.Key);
            // No tls field in the JSON leaves Tls null.
            Assert.Null(account.Tls);
            // The top-level city joins the cities list after Bergen, and CurrentCity is that very
            // instance, not an equal copy.
            Assert.Equal(new[] { "Bergen", "Oslo" }, account.Cities.ConvertAll(x => x.name));
            Assert.Same(account.Cities[1], account.CurrentCity);
            // A proxy_ip makes ProxySupport true; proxy_port and port map to ProxyPort and
            // ConfPort.
            Assert.True(account.ProxySupport);
            Assert.Equal(8080, account.ProxyPort);
            Assert.Equal(1194, account.ConfPort);
        }

        [Fact]
        public void PptpGenerate()
        {
            var pptp = JsonConvert.DeserializeObject<Pptp>("{'id':7,'host':'vpn.example','ipsec':'secret','username':'bob','city':'Oslo'," +
                "'cities':[{'name':'Oslo','country':'Norway'}],'plan_name':'PPTP'}");

            var account = pptp.Generate(false);

            // host maps to ServerAddress and ipsec to secret.
            Assert.Equal("vpn.example", account.ServerAddress);
            Assert.Equal("secret", account.secret);
            Assert.Equal("bob", account.Username);
            // Here the top-level city is already in cities, and that list entry itself becomes
            // CurrentCity.
            Assert.Same(account.Cities[0], account.CurrentCity);
        }

        [Fact]
        public void ResetAndSaveSettings()
        {
            var settings = JsonConvert.DeserializeObject<Settings>("{}");
            // ResetSettings fills in the defaults asserted below: three servers, 15 ports, the
            // tier protocol and saving on.
            settings.ResetSettings();

            Assert.Equal(new[] { "server1.example", "server2.example", "server3.example" }, settings.Servers.ConvertAll(x => x.address));
            Assert.Equal(15, settings.Ports.Count);
            Assert.Equal("tier", settings.Proto);
            Assert.True(settings.Save);

            // A file is written first, so the assertion shows that SaveSettings removes it even
            // with Save true.
            File.WriteAllText(SettingsFile, "{}");
            settings.SaveSettings();
            Assert.False(File.Exists(SettingsFile));
        }

        [Fact]
        public void InstanceFillsWhatTheFileLacks()
        {
            // The private static field behind Settings.Instance; setting it to null makes the next
            // Instance access load the file again.
            var instance = typeof(Settings).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            var current = instance.GetValue(null);
            try
            {
                // The file holds only times_launched, so every other asserted value must come from
                // defaults.
                File.WriteAllText(SettingsFile, "{'times_launched':4}");
                instance.SetValue(null, null);

                Assert.Equal(3, Settings.Instance.Servers.Count);
                Assert.Equal(15, Settings.Instance.Ports.Count);
                Assert.Empty(Settings.Instance.preferredProtocols);
                // 4 in the file reads back as 5, so loading through Instance counts one more
                // launch.
                Assert.Equal(5, Settings.Instance.TimesLaunched);
            }
            finally
            {
                // Putting the old instance back keeps the file-loaded one out of later tests.
                instance.SetValue(null, current);
            }
        }

        [Fact]
        public void PacketsAreSerializedAndReadBack()
        {
            // A BlockIP packet carrying an address, serialized and then parsed back by the
            // byte-array constructor.
            var packet = new RPCPacket(new RPCPacket(RPCPacket.PacketType.BlockIP, "10.0.0.1").Serialize());
            Assert.Equal((byte)RPCPacket.PacketType.BlockIP, packet.GetPacketType());
            Assert.Equal("10.0.0.1", packet.GetPayload());

            var bytes = new RPCPacket(RPCPacket.PacketType.Pulse).Serialize();
            // Pulse with no payload serializes to the single type byte 0, and reading that array
            // gives an empty payload and the same bytes again.
            Assert.Equal(new byte[] { 0 }, bytes);
            Assert.Equal("", new RPCPacket(bytes).GetPayload());
            Assert.Equal(bytes, new RPCPacket(bytes).Serialize());
        }

        [Fact]
        public void DescriptionsAndRoutes()
        {
            Assert.Equal("The account is disabled.", PPPErrors.GetErrorDescription(647));
            // Codes with no entry give an empty string.
            Assert.Equal("", PPPErrors.GetErrorDescription(1));
            Assert.Equal("IPSec v1", EnumHelpers.GetEnumDescription(VPNProtocol.IPSec));
            Assert.Equal("Unknown", EnumHelpers.GetEnumDescription(ChangeError.Unknown));
            // Route prints as address/prefix length, then Tunnel or Direct from the third
            // argument.
            Assert.Equal("10.0.0.0/8 --> Tunnel", new Route("10.0.0.0", 8, true).ToString());
            Assert.Equal("10.0.0.0/8 --> Direct", new Route("10.0.0.0", 8, false).ToString());
        }
    }
}
