/*
 * Flips an OpenVPN account between UDP and TCP by asking the server for the opposite transport,
 * then merges the reply into local state. Process first settles which in-memory OpenAccount to
 * update, posts the request, and on a changed reply copies the regenerated settings onto that
 * instance and swaps the matching Open record in Account.Instance. After the first lookup every
 * outcome sends a pelrerex.switch.protocol notification, and failures also set Error to a
 * ChangeError.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolmeRex.Actions {
	internal class ChangeOpenProtocol : Action, IAction  {
		OpenAccount _account;

		public ChangeOpenProtocol(OpenAccount account) {
			_account = account;
		}
		public void Process() {
			// A stale instance is replaced by the listed account with the same PackageID only if
			// its transport still matches. Otherwise Process returns with no notification and
			// leaves Error unset.
			if (!Account.Instance.AccountList.Contains(_account)) {
				IAccount maybeAccount = (Account.Instance.AccountList.FirstOrDefault(x => x.PackageID == _account.PackageID));

				if (maybeAccount != null && ((OpenAccount)maybeAccount).Udp == _account.Udp) {
				    _account = (OpenAccount)maybeAccount;
				} else {
                                    return;
                                }
			}

			// Asks for the opposite transport on its usual port: an account now on UDP requests
			// tcp on 443, and one on TCP requests udp on 1194.
			DIPResult result = DIPInterface.Instance.Post("change_open/", new Dictionary<string, object> {
				{"key", Settings.Instance.Key},
				{"pack", _account.PackageID}, 
				{"proto", _account.Udp? "tcp": "udp" }, 
				{"port", _account.Udp? 443:1194 },
                                {"version", StrongConstants.CURRENT_API_VERSION}
			}, typeof(Account), 120);

			if (result.StatusCode == 200) {
				Account accInfo = result.Payload as Account;
				if (accInfo != null && accInfo.success) {
                                // The reply is stored before the checks below, so it is kept even
                                // when the change is then reported as failed.
                                Settings.Instance.account = accInfo;
					Open accOpen = null;
					// The try covers a reply whose open list is null. That case and a missing
					// package both count as AccountDisappeared.
					try {
						accOpen = accInfo.open.Find(x => x.id == _account.PackageID);
					}
					catch {
						NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.protocol.failed", ChangeError.AccountDisappeared);
						Error = ChangeError.AccountDisappeared;
						return;
					}
					if (accOpen == null) {
						NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.protocol.failed", ChangeError.AccountDisappeared);
						Error = ChangeError.AccountDisappeared;
						return;
					}

					// An unchanged transport or hash means the server changed nothing, so the
					// preference is pinned to the transport still in use.
					if (accOpen.udp == _account.Udp || accInfo.Hash == Account.Instance.Hash) {
						NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.protocol.failed", ChangeError.AccountDidntUpdate);
                        _account.PreferredProtocol = _account.Udp ? VPNProtocol.OpenVPN_UDP : VPNProtocol.OpenVPN_TCP;
                        Error = ChangeError.AccountDidntUpdate;
					}
					else {
						OpenAccount newAcc = accOpen.Generate(true);
						// Fields are copied onto the existing instance instead of replacing it, so
						// every holder of this reference sees the new settings.
						_account.Udp = newAcc.Udp;
						_account.Cipher = newAcc.Cipher;
						_account.ConfPort = newAcc.ConfPort;
						_account.Config = newAcc.Config;
						_account.Tls = newAcc.Tls;
						_account.TunMtu = newAcc.TunMtu;
						_account.Mss = newAcc.Mss;
						_account.Fragment = newAcc.Fragment;
						_account.Hash = newAcc.Hash;

						Open oldOpen = Account.Instance.open.Find(x => x.id == _account.PackageID);
						Account.Instance.open.Remove(oldOpen);
						Account.Instance.open.Add(accOpen);
						Account.Instance.AccountListHash = accInfo.Hash;
						Account.Instance.Hash = accInfo.Hash;

						NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.protocol.success", _account);
					}
				}
				else {
					NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.protocol.failed", ChangeError.Unknown);
					Error = ChangeError.Unknown;
				}
			}
			else {
				NotificationCenter.Instance.FireNotification(this, "pelrerex.switch.protocol.failed", ChangeError.Unknown);
				Error = ChangeError.Unknown;
			}
		}
	}
}
