/*
 * An account package offering L2TP, SSTP, IPSec and PPTP, with IKEv2 as a fifth when SupportsIkev2
 * is set; each read builds a new list.
 */
using System.Collections.Generic;
using SolmeRex.AccountInterfaces;

namespace SolmeRex
{
    public class PPTPAccount : BaseAccount, IAccount
    {
        public string secret;

        public override List<VPNProtocol> SupportedProtocols
        {
            get
            {
                var protocols = new List<VPNProtocol> { VPNProtocol.L2TP, VPNProtocol.SSTP, VPNProtocol.IPSec, VPNProtocol.PPTP };
                if (SupportsIkev2) protocols.Add(VPNProtocol.IKEv2);

                return protocols;
            }
        }
    }
}
