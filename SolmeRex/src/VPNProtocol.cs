/*
 * Lists the VPN protocols with fixed numeric codes and Description display text, and declares the
 * contract for connecting and disconnecting.
 */
using System.ComponentModel;

namespace SolmeRex {
	public enum VPNProtocol {
               /// <summary>
               /// None marks no protocol, and BaseAccount never picks it as a preference.
               /// </summary>
               [DescriptionAttribute("None")]
               None = 0,
		[DescriptionAttribute("PPTP")]
		PPTP = 1,
		[DescriptionAttribute("L2TP")]
		L2TP = 2,
		[DescriptionAttribute("SSTP")]
		SSTP = 3,
		[DescriptionAttribute("IPSec v1")]
		IPSec = 4,
		[DescriptionAttribute("IKEv2")]
		IKEv2 = 5,
		[DescriptionAttribute("OpenVPN TCP")]
		OpenVPN_TCP = 6,
		[DescriptionAttribute("OpenVPN UDP")]
		OpenVPN_UDP = 7,
		[DescriptionAttribute("OpenVPN Proxy")]
		OpenVPN_Proxy = 8,
	}

	public interface IVPNWrapper {
		bool Connect(VPNProtocol protocolType);

		void Disconnect();
	}
}
