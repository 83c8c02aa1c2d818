/*
 * Declares the delegate signatures, enums and IAccount contract used across the dialer.
 * BaseAccount implements IAccount, which exposes Name and SupportedProtocols as read-only.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using SolmeRex.Actions;
using SolmeRex.FFP;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace SolmeRex {
    public delegate void NotificationReceiver(Notification notification);
    public delegate void ErrorHandler(object sender, ErrorType e, string additionalInfo);
    public delegate void ConnectionStatusHandler(object sender, bool connected);
    public delegate void DebugLogHandler(object sender, string line);

    /// <summary>
    /// Explicit values pin the codes 0 to 4 even if members are reordered.
    /// </summary>
    public enum DropOperation {
        Reorder = 0,
        MoveToHere = 1,
        CopyToHere = 2,
        MoveFromHere = 3,
        CopyFromHere = 4
    }

    /// <summary>
    /// Members count up from 0, so CANTCONNECT is 0 and PPTP_NFI is 6. Inserting a member shifts
    /// every later code.
    /// </summary>
    public enum ErrorType {
        CANTCONNECT,
        SERVERDROP,
        OPEN_NOTAP,
        OPEN_TAPINUSE,
        PPTP_CANCEL,
        PPTP_TIMEOUT,
        PPTP_NFI,
    }

    public interface IAccount {
        int PackageID { get; set; }
        string PackageType { get; set; }
        int PackageTypeID { get; set; }
        string Name { get; }
        string Prefix { get; set; }
        City CurrentCity { get; set; }
        List<City> Cities { get; set; }
        List<VPNProtocol> SupportedProtocols { get; }
        VPNProtocol PreferredProtocol { get; set; }
    }

    /// <summary>
    /// None is 0 and the rest count up, so Disconnected is 1 and Processing is 6.
    /// </summary>
    public enum DialerState {
        None = 0,
        Disconnected,
        Disconnecting,
        Connecting,
        Connected,
        Reconnecting,
        Processing
    }
}
