/*
 * Checks that Account builds AccountList from its open and pptp packages, keeps it until Hash
 * changes, and then refills the same list object.
 */
using Newtonsoft.Json;
using Xunit;

namespace SolmeRex.Tests
{
    public class AccountTests
    {
        [Fact]
        public void AccountListIsMadeFromOpenAndPptpAndMadeAgainWhenTheHashChanges()
        {
            var account = JsonConvert.DeserializeObject<Account>(
                "{'hash':'1','open':[{'id':1,'name':'user_one','city':'Oslo'}],'pptp':[{'id':2,'city':'Oslo'}]}");
            var list = account.AccountList;

            Assert.Collection(list, x => Assert.IsType<OpenAccount>(x), x => Assert.IsType<PPTPAccount>(x));

            account.pptp.Clear();
            // Clearing pptp alone leaves the cached list untouched, so it still holds two entries.
            Assert.Equal(2, account.AccountList.Count);

            // A new hash makes the list rebuild in place, so the same object now holds only the
            // open entry.
            account.Hash = "2";
            Assert.Same(list, account.AccountList);
            Assert.Single(list);
        }
    }
}
