/*
 * Replaces the cached open and pptp records in Account.Instance with those of a newly received
 * Account, then records its hash and stores it in Settings. An account with no email is ignored.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace SolmeRex.Actions {
	class ReloadAccount: Action, IAction {
		Account newAccount;
		Settings settings = Settings.Instance;
		Account accInfo = Account.Instance;

		public ReloadAccount(Account _account) {
			newAccount = _account;
		}
		public void Process() {
			if (String.IsNullOrEmpty(newAccount.email)) return;

			// Clearing and refilling keeps the same list instances, so code holding them sees the
			// new contents.
			Account.Instance.open.Clear();
			Account.Instance.pptp.Clear();


			Account.Instance.open.AddRange(newAccount.open);
			Account.Instance.pptp.AddRange(newAccount.pptp);
			List<IAccount> accountList =  Account.Instance.AccountList;
			Account.Instance.Hash = newAccount.Hash;
			Settings.Instance.account = newAccount;
		}
	}
}
