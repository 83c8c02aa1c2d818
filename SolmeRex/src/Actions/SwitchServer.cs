/*
 * Moves one package to another server through the switch/ endpoint, chosen either by city or by
 * server prefix. Process builds the request and finds the package in the reply, first among the
 * open records and then among the pptp records. It replaces the cached record and treats an
 * unchanged prefix as no switch. Outcomes go out as pelrerex.switch notifications, and failures
 * also set Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolmeRex.Actions {
	public class SwitchServer: Action, IAction {
		public IAccount TargetAccount;
		public City TargetCity;
		public string TargetPrefix;
		Settings settings = Settings.Instance;

		/// <summary>
		/// Each constructor sets only one of TargetCity and TargetPrefix. Process picks the request
		/// form by whether TargetPrefix is empty.
		/// </summary>
		public SwitchServer(IAccount account, City targetCity) {
			TargetAccount = account;
			TargetCity = targetCity;
		}
		public SwitchServer(IAccount account, string serverPrefix) {
			TargetAccount = account;
			TargetPrefix = serverPrefix;
		}
		public void Process() {
			var parameters = new Dictionary<string, object> {
				{"key", Account.Instance.key},
				{"pack", TargetAccount.PackageID},
                                {"version", StrongConstants.CURRENT_API_VERSION}
			};

			// only switch proto if TIER is not enabled
			if (settings.Proto != ("tier") && String.IsNullOrEmpty(TargetPrefix)) {
				parameters.Add("proto", Settings.Instance.Proto);
			}

			if (!String.IsNullOrEmpty(TargetPrefix)) {
				parameters.Add("prefix", TargetPrefix);
			} else {
				// The city name is sent as UTF-16LE bytes in base64, so "A" (bytes 41 00) becomes
				// "QQA=". TargetCity must be set when no prefix was given.
				parameters.Add("city", Convert.ToBase64String(UnicodeEncoding.Unicode.GetBytes(TargetCity.name)));
			}


			DIPResult result = DIPInterface.Instance.Post("switch/", parameters, typeof(Account), 120);

			if (result.StatusCode == 200) {
				Account accInfo = result.Payload as Account;
				if (accInfo == null || !accInfo.success) {
					Error = ChangeError.Unknown;
					NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.failed", Error);
					return;
				}
				object accObject = null;
				accObject = accInfo.open.FirstOrDefault(x => x.id == TargetAccount.PackageID);
				if (accObject == null) accObject = accInfo.pptp.FirstOrDefault(x => x.id == TargetAccount.PackageID);
				if (accObject == null) {
					Error = ChangeError.AccountDisappeared;
					NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.failed", Error);
					return;
				}
				IAccount finalAccount = null;

				// Every record with this ID leaves both lists before the found one is added back,
				// so a package that changed type ends up in only one list. This runs even when the
				// prefix check below reports no switch.
				Account.Instance.open.RemoveAll(x => x.id == TargetAccount.PackageID);
				Account.Instance.pptp.RemoveAll(x => x.id == TargetAccount.PackageID);

				if (accObject is Open) {
					finalAccount = ((Open)accObject).Generate(false);
					Account.Instance.open.Add((Open)accObject);
				}
				else {
					finalAccount = ((Pptp)accObject).Generate(false);
					Account.Instance.pptp.Add((Pptp)accObject);
				}

				if (finalAccount.Prefix == TargetAccount.Prefix) {
					Error = ChangeError.AccountDidntUpdate;
					NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.failed", Error);
				}
				else {
					Account.Instance.AccountList.Remove(TargetAccount);
					Account.Instance.AccountList.Add(finalAccount);
					Account.Instance.AccountListHash = accInfo.Hash;
					Account.Instance.Hash = accInfo.Hash;
					// Handlers run before Settings.Instance.account is replaced on the next line.
					NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.success", finalAccount);
				    Settings.Instance.account = accInfo;
				}
			}
			else {
				Error = ChangeError.Unknown;
				// This failure carries the target prefix or city as its payload, not a
				// ChangeError.
				NotificationCenter.Instance.FireNotification(this,
					"pelrerex.switch.failed", (!String.IsNullOrEmpty(TargetPrefix) ? (object)TargetPrefix : TargetCity)
				);
			}
		}
	}
}
