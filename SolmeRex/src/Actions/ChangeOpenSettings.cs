/*
 * Defines the failure codes used by the change and switch actions, and an action that sends edited
 * OpenVPN settings for one package to the server. Process builds the request from the Open record
 * it was given and posts it. On a successful, changed reply it copies the regenerated settings
 * onto the matching entry of Account.Instance.AccountList and replaces its Open record. Results go
 * out as pelrerex.change.settings notifications, and failures are also stored in Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolmeRex.Actions {
	/// <summary>
	/// Serves both as the Error value and as the payload of failure notifications.
	/// </summary>
	public enum ChangeError {
		AccountDisappeared,
		AccountDidntUpdate,
		Unknown
	}
	internal class ChangeOpenSettings : Action, IAction {
		public Open _account;

		Settings settings = Settings.Instance;

		public ChangeOpenSettings(Open account) {
			_account = account;
		}
		public void Process() {
			// Unlike the protocol flip, proto and port follow the record's own udp flag: udp sends
			// udp on 1194, otherwise tcp on 443. tls is sent only as whether a value exists, and a
			// null scramble is sent as the text "null".
			var parameters = new Dictionary<string, object> {
				{"key", settings.Key},
				{"pack", _account.id},
				{"proto", _account.udp ? "udp" : "tcp"},
				{"port", _account.udp ? 1194 : 443},
				{"mtu", _account.tun_mtu},
				{"mss", _account.mss },
				{"frag", _account.fragment},
				{"enc", _account.cipher},
				{"tls", _account.tls != null},
				{"scramble", _account.scramble?? "null" },
				{"version", StrongConstants.CURRENT_API_VERSION}
			};

			// When the record has no scramble word, the scramble_word key is left out of the
			// request.
			if (_account.scramble_word != null) {
				if (_account.SharedIPServer) {
					// shared IP servers always send a fixed scramble word
					parameters.Add("scramble_word", "hellointranetteam");
				}
				else {
					parameters.Add("scramble_word", _account.scramble_word);
				}
			}

			DIPResult result = DIPInterface.Instance.Post("change_open/", parameters, typeof(Account), 120);
			if (result.StatusCode == 200) {
				Account accInfo = result.Payload as Account;
				if (accInfo != null && accInfo.success) {
					Settings.Instance.account = accInfo;
					Open accOpen = null;

					try {
						accOpen = accInfo.open.Find(x => x.id == _account.id);
					}
					catch {
						NotificationCenter.Instance.FireNotification(this, "pelrerex.change.settings.failed", ChangeError.AccountDisappeared);
						Error = ChangeError.AccountDisappeared;
						return;
					}
					if (accOpen == null) {
						NotificationCenter.Instance.FireNotification(this, "pelrerex.change.settings.failed", ChangeError.AccountDisappeared);
						Error = ChangeError.AccountDisappeared;
						return;
					}

					// Only an unchanged hash counts as no update here, because the requested
					// transport may equal the current one.
					if (accInfo.Hash == Account.Instance.Hash) {
						NotificationCenter.Instance.FireNotification(this, "pelrerex.change.settings.failed", ChangeError.AccountDidntUpdate);
						Error = ChangeError.AccountDidntUpdate;
					}
					else {
						OpenAccount newAcc = accOpen.Generate(true);
						// First throws if no listed account has this package ID, and the cast
						// throws if that account is not an OpenAccount.
						OpenAccount currentAcc = (OpenAccount)Account.Instance.AccountList.First(x => x.PackageID == _account.id);

						currentAcc.Udp = newAcc.Udp;
						currentAcc.Cipher = newAcc.Cipher;
						currentAcc.ConfPort = newAcc.ConfPort;
						currentAcc.Config = newAcc.Config;
						currentAcc.Tls = newAcc.Tls;
						currentAcc.TunMtu = newAcc.TunMtu;
						currentAcc.Mss = newAcc.Mss;
						currentAcc.Fragment = newAcc.Fragment;
						currentAcc.Hash = newAcc.Hash;
						currentAcc.Cipher = newAcc.Cipher;
						// The scramble fields are copied as well, because this action can change
						// them.
						currentAcc.Scramble = newAcc.Scramble;
						currentAcc.ScrambleWord = newAcc.ScrambleWord;

						Open oldOpen = Account.Instance.open.Find(x => x.id == _account.id);
						Account.Instance.open.Remove(oldOpen);
						Account.Instance.open.Add(accOpen);
						Account.Instance.AccountListHash = accInfo.Hash;
						Account.Instance.Hash = accInfo.Hash;

						NotificationCenter.Instance.FireNotification(this, "pelrerex.change.settings.success", currentAcc);
					}
				}
				else {
					NotificationCenter.Instance.FireNotification(this, "pelrerex.change.settings.failed", ChangeError.Unknown);
					Error = ChangeError.Unknown;
				}
			}
			else {
				NotificationCenter.Instance.FireNotification(this, "pelrerex.change.settings.failed", ChangeError.Unknown);
				Error = ChangeError.Unknown;
			}
		}
	}
}
