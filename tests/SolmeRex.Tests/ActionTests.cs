using System.Collections.Generic;
using System.Linq;
using SolmeRex.Actions;
using Xunit;

namespace SolmeRex.Tests
{
    /// <summary>
    /// The account actions and the poll against the account service stand-in.
    /// </summary>
    public class ActionTests
    {
        private static Account LogIn()
        {
            Settings.Instance.Save = true;
            Assert.True(new Login(LoginTests.Email, LoginTests.Password).Success);
            return Account.Instance;
        }

        /// <summary>
        /// The list is both the subscriber object and, through Add, the handler. It stays
        /// subscribed, so it collects every later notification under that name.
        /// </summary>
        private static List<Notification> Listen(string name)
        {
            var received = new List<Notification>();
            NotificationCenter.Instance.SubscribeToNotification(name, received, received.Add);
            return received;
        }

        /// <summary>
        /// Single throws unless the list holds exactly one OpenAccount, which the test user's
        /// single open package provides.
        /// </summary>
        private static OpenAccount Open(Account account)
        {
            return account.AccountList.OfType<OpenAccount>().Single();
        }

        [Fact]
        public void SwitchServerToACityReplacesTheListEntry()
        {
            var account = Open(LogIn());
            // Needs at least two cities in the package, since it picks any city other than the
            // current one.
            var city = account.Cities.First(x => x.name != account.CurrentCity.name);
            var succeeded = Listen("pelrerex.switch.success");

            var action = new SwitchServer(account, city);
            action.Process();

            Assert.Null(action.Error);
            // A successful switch puts a new OpenAccount in the list, so the old object is gone
            // from it.
            Assert.DoesNotContain(account, Account.Instance.AccountList);
            Assert.Equal(city.name, Open(Account.Instance).CurrentCity.name);
            // The success notification carries the new entry, not the object that was switched.
            Assert.Same(Open(Account.Instance), Assert.Single(succeeded).payload);

            action = new SwitchServer(Open(Account.Instance), new City { name = "Atlantis" });
            action.Process();

            Assert.Equal(ChangeError.Unknown, action.Error);
        }

        [Fact]
        public void SwitchServerToAPrefixAndToTheSameOneAgain()
        {
            var account = Open(LogIn());
            // Takes the first open server whose prefix differs from the current one, so the first
            // switch really changes the account.
            var prefix = account.Cities.SelectMany(x => x.Servers.OpenServers).First(x => x.Prefix != account.Prefix).Prefix;

            var action = new SwitchServer(account, prefix);
            action.Process();

            Assert.Null(action.Error);
            Assert.Equal(prefix, Open(Account.Instance).Prefix);

            action = new SwitchServer(Open(Account.Instance), prefix);
            action.Process();

            Assert.Equal(ChangeError.AccountDidntUpdate, action.Error);
        }

        [Fact]
        public void ChangeOpenProtocolFlipsUdpAndFailsWithTheServiceDown()
        {
            var account = Open(LogIn());
            var udp = account.Udp;

            new ChangeOpenProtocol(account).Process();

            // Flipping the protocol also moves the port: a UDP account becomes TCP on 443, and a
            // TCP one becomes UDP on 1194.
            Assert.Equal(!udp, account.Udp);
            Assert.Equal(udp ? 443 : 1194, account.ConfPort);

            var servers = Settings.Instance.Servers;
            Settings.Instance.Servers = new List<DipServer> { new DipServer("localhost:1", 1) };
            try
            {
                var action = new ChangeOpenProtocol(account);
                action.Process();

                Assert.Equal(ChangeError.Unknown, action.Error);
            }
            finally
            {
                Settings.Instance.Servers = servers;
            }

            var key = Settings.Instance.Key;
            Settings.Instance.Key = "unknown";
            var refused = new ChangeOpenProtocol(account);
            refused.Process();
            Settings.Instance.Key = key;

            Assert.Equal(ChangeError.Unknown, refused.Error);
        }

        [Fact]
        public void ChangeOpenSettingsCopiesIntoTheSameAccountAndNothingChangedFails()
        {
            var account = Open(LogIn());
            // A clone lets the test edit the settings without touching the package held by
            // Account.Instance.
            var open = (Open)Account.Instance.open.Single().Clone();
            // Toggling between 1400 and 1300 makes the MTU always differ from the current value,
            // so the first request really changes the package.
            open.tun_mtu = open.tun_mtu == 1400 ? 1300 : 1400;
            open.cipher = "AES-128-GCM";
            open.scramble = "xormask";
            open.scramble_word = "word";
            var failed = Listen("pelrerex.change.settings.failed");

            new ChangeOpenSettings(open).Process();

            // Unlike SwitchServer, this action updates the existing OpenAccount in place, so the
            // same object now carries the new values.
            Assert.Same(account, Open(Account.Instance));
            Assert.Equal(open.tun_mtu, account.TunMtu);
            Assert.Equal("AES-128-GCM", account.Cipher);
            Assert.Equal("word", account.ScrambleWord);
            Assert.Empty(failed);

            // Sending the same settings again leaves the hash unchanged, and the action both posts
            // a failed notification and sets Error.
            var action = new ChangeOpenSettings(open);
            action.Process();

            Assert.Equal(ChangeError.AccountDidntUpdate, Assert.Single(failed).payload);
            Assert.Equal(ChangeError.AccountDidntUpdate, action.Error);

            open.id = 0;
            action = new ChangeOpenSettings(open);
            action.Process();

            Assert.Equal(ChangeError.Unknown, failed.Last().payload);
            Assert.Equal(ChangeError.Unknown, action.Error);
        }

        [Fact]
        public void ReloadAccountReplacesThePackagesAndTheListIsMadeAgain()
        {
            var list = LogIn().AccountList;
            // Fetches a fresh copy of the account straight from the login call, without going
            // through Login, so Account.Instance is not touched until ReloadAccount runs.
            var fetched = (Account)DIPInterface.Instance.Post("login/", new Dictionary<string, object> { { "key", LoginTests.Key } }, typeof(Account), 30).Payload;
            fetched.open.Clear();
            fetched.Hash = "reloaded";

            new ReloadAccount(fetched).Process();

            Assert.Empty(Account.Instance.open);
            // The changed hash makes the existing list rebuild in place, now holding only the PPTP
            // entry.
            Assert.Same(list, Account.Instance.AccountList);
            Assert.IsType<PPTPAccount>(Assert.Single(list));
        }

        [Fact]
        public void PollReloadsAChangedAccountAndLogsOutAnUnknownKey()
        {
            var account = LogIn();
            account.open.Clear();
            // The stale hash differs from the service's, so the poll answer includes the full
            // account and the poll reloads it.
            account.Hash = "stale";

            var data = PollWorker.Instance.Poll();

            Assert.Equal(data.hash, account.Hash);
            Assert.Single(account.open);
            Assert.Contains(account.AccountList, x => x is OpenAccount);
            Assert.Equal("Oslo", data.city);

            account.key = "unknown";

            Assert.True(PollWorker.Instance.Poll().logout);
            Assert.Null(Settings.Instance.account);
        }

        [Fact]
        public void StartAtLoginIsSetAndCleared()
        {
            // Fresh instances read Enabled back, so each check sees the stored state rather than
            // what the setting instance holds.
            var helper = new RegistryStartupHelper();

            helper.Enabled = true;
            Assert.True(new RegistryStartupHelper().Enabled);

            helper.Enabled = false;
            Assert.False(new RegistryStartupHelper().Enabled);
        }
    }
}
