using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SolmeRex
{
    /// <summary>
    /// The account as the account service sends it. AccountList is made from open and pptp, and
    /// made again, in the same list object, once Hash no longer equals AccountListHash.
    /// </summary>
    public class Account
    {
        private static Account _instance;

        public static Account Instance
        {
            get { return _instance ?? (_instance = new Account()); }
        }

        [JsonProperty("success")] public bool success;

        [JsonProperty("error")] public string error;

        [JsonProperty("email")] public string email;

        [JsonProperty("key")] public string key;

        [JsonProperty("hash")] public string Hash;

        [JsonProperty("dips")] public List<DipServer> dips;

        [JsonProperty("open")] public List<Open> open = new List<Open>();

        [JsonProperty("pptp")] public List<Pptp> pptp = new List<Pptp>();

        [JsonIgnore] public string AccountListHash;

        [JsonIgnore] public bool Offline;

        private readonly List<IAccount> _accountList = new List<IAccount>();

        [JsonIgnore]
        public List<IAccount> AccountList
        {
            get
            {
                if (Hash != AccountListHash)
                {
                    Generate();
                }

                return _accountList;
            }
        }

        public void Generate()
        {
            _accountList.Clear();
            _accountList.AddRange(open.Select(x => x.Generate(false)));
            _accountList.AddRange(pptp.Select(x => x.Generate(false)));
            AccountListHash = Hash;
        }

        public void SetInstance(Account account)
        {
            _instance = account;
        }

        /// <summary>
        /// Takes the given account's data into this instance, which keeps its own AccountList.
        /// </summary>
        public void UpdateInstance(Account account)
        {
            email = account.email;
            key = account.key;
            dips = account.dips;
            open = account.open;
            pptp = account.pptp;
            Hash = account.Hash;
        }
    }
}
