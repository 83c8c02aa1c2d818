/*
 * Exercises login against a running account service; each Login stores its result in the shared
 * Account.Instance, which the assertions and the settings round trip then read. The assembly
 * attribute makes the tests run one at a time, since they share Account.Instance and
 * Settings.Instance. The server test swaps Settings.Instance.Servers and puts the old list back in
 * finally.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolmeRex.Tests
{
    /// <summary>
    /// Against the account service stand-in that test.sh starts, with its data.json user.
    /// </summary>
    public class LoginTests
    {
        /// <summary>
        /// Credentials and key of the user the service data holds; the key-only test expects
        /// Login(Key) to resolve back to this Email.
        /// </summary>
        public const string Email = "demo@example.com";
        public const string Password = "demo-password";
        public const string Key = "DEMO-KEY-0001";

        [Fact]
        public void LoginWithEmailAndPasswordSetsTheAccount()
        {
            var login = new Login(Email, Password);

            Assert.True(login.Success, login.Error);
            // A successful login fills the singleton Account.Instance rather than the Login
            // object, so the account is read from there.
            Assert.Equal(Key, Account.Instance.key);
            Assert.Contains(Account.Instance.AccountList, x => x is OpenAccount);
            Assert.Contains(Account.Instance.AccountList, x => x is PPTPAccount);
        }

        [Fact]
        public void LoginWithTheKeyAlone()
        {
            var login = new Login(Key);

            Assert.True(login.Success, login.Error);
            Assert.Equal(Email, Account.Instance.email);
        }

        [Fact]
        public void WrongPasswordGivesTheServiceError()
        {
            var login = new Login(Email, "wrong");

            Assert.False(login.Success);
            // The service's own message is passed through unchanged as Error.
            Assert.Equal("Invalid credentials", login.Error);
        }

        [Fact]
        public void BestServerIsTheNearestAndNoAnswerIsStatusZero()
        {
            var servers = Settings.Instance.Servers;
            try
            {
                // GetBestServer is expected to pick the entry whose second argument is lowest (1
                // here), whatever its place in the list.
                Settings.Instance.Servers = new List<DipServer> { new DipServer("far", 3), new DipServer("localhost:1", 1), new DipServer("mid", 2) };

                Assert.Equal("localhost:1", DIPInterface.Instance.GetBestServer());
                // With no reply from that server, Post is expected to report StatusCode 0 instead
                // of throwing.
                Assert.Equal(0, DIPInterface.Instance.Post("login/", new Dictionary<string, object>(), typeof(Account), 5).StatusCode);
            }
            finally
            {
                // Restoring the list keeps the swapped servers out of every later test.
                Settings.Instance.Servers = servers;
            }
        }

        [Fact]
        public void SavedAccountComesBackFromTheSettingsJson()
        {
            // Login fills Account.Instance, which the settings below carry into JSON.
            var login = new Login(Email, Password);
            var settings = JsonConvert.DeserializeObject<Settings>("{}");
            settings.Save = true;
            settings.account = Account.Instance;

            // After the JSON round trip, Key is expected to come from account.key and Servers to
            // hold just one entry, at the account's first dips address.
            var read = JsonConvert.DeserializeObject<Settings>(JsonConvert.SerializeObject(settings));

            Assert.Equal(Key, read.Key);
            Assert.Equal(Key, read.account.key);
            Assert.Equal(Account.Instance.dips[0].address, read.Servers.Single().address);
            Assert.Equal(Account.Instance.open.Count, read.account.open.Count);
        }
    }
}
