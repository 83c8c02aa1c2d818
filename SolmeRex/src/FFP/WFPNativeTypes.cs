using System;
using System.Runtime.InteropServices;

namespace SolmeRex.FFP
{
    /// <summary>
    /// The native GUID; Data4 holds 8 bytes inline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GUID
    {
        public UInt32 Data1;
        public UInt16 Data2;
        public UInt16 Data3;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1)]
        public byte[] Data4;
    }

    /// <summary>
    /// A GUID without reference fields, so that it can share the bytes of a UInt64 in a union.
    /// Data4 holds the last 8 bytes as one number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct UnalignedGUID
    {
        public UInt32 Data1;
        public UInt16 Data2;
        public UInt16 Data3;
        public UInt64 Data4;
    }

    /// <summary>
    /// Values of the native FWP_DATA_TYPE that this code uses.
    /// </summary>
    internal enum FWP_DATA_TYPE
    {
        FWP_EMPTY = 0,
        FWP_UINT8 = 1,
        FWP_UINT16 = 2,
        FWP_UINT64 = 4,
        FWP_BYTE_BLOB_TYPE = 12,
        FWP_V4_ADDR_MASK = 0x100,
        FWP_V6_ADDR_MASK = 0x101,
        FWP_RANGE_TYPE = 0x102
    }

    internal enum FWP_MATCH_TYPE
    {
        FWP_MATCH_EQUAL = 0,
        FWP_MATCH_NOT_EQUAL = 10
    }

    /// <summary>
    /// type decides which union member applies. Values wider than 32 bits are held through a
    /// pointer, so the union is pointer-sized.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FWP_VALUE0
    {
        public FWP_DATA_TYPE type;
        public FWP_VALUE0_Union Union;

        [StructLayout(LayoutKind.Explicit)]
        public struct FWP_VALUE0_Union
        {
            [FieldOffset(0)] public byte uint8;
            [FieldOffset(0)] public UInt16 uint16;
            [FieldOffset(0)] public IntPtr uint64;
        }
    }

    /// <summary>
    /// As FWP_VALUE0, with the pointers to an address and mask or a range besides.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FWP_CONDITION_VALUE0
    {
        public FWP_DATA_TYPE type;
        public FWP_CONDITION_VALUE0_Union Union;

        [StructLayout(LayoutKind.Explicit)]
        public struct FWP_CONDITION_VALUE0_Union
        {
            [FieldOffset(0)] public UInt16 uint16;
            [FieldOffset(0)] public IntPtr uint64;
            [FieldOffset(0)] public IntPtr byteBlob;
            [FieldOffset(0)] public IntPtr v4AddrMask;
            [FieldOffset(0)] public IntPtr v6AddrMask;
            [FieldOffset(0)] public IntPtr rangeValue;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FWPM_SESSION0
    {
        public GUID sessionKey;
        public FWPM_DISPLAY_DATA0 displayData;
        public uint flags;
        public uint txnWaitTimeoutInMSec;
        public uint processId;
        public IntPtr sid;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string username;
        public int kernelMode;
    }

    /// <summary>
    /// NumEntries rows follow at the offset of Table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MIB_IF_TABLE2
    {
        public uint NumEntries;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NetConstants.ANY_SIZE)]
        public MIB_IF_ROW2[] Table;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MIB_IF_ROW2
    {
        public NET_LUID InterfaceLuid;
        public uint InterfaceIndex;
        public Guid InterfaceGuid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NetConstants.IF_MAX_STRING_SIZE + 1)]
        public string Alias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NetConstants.IF_MAX_STRING_SIZE + 1)]
        public string Description;
        public uint PhysicalAddressLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NetConstants.IF_MAX_PHYS_ADDRESS_LENGTH)]
        public byte[] PhysicalAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NetConstants.IF_MAX_PHYS_ADDRESS_LENGTH)]
        public byte[] PermanentPhysicalAddress;
        public uint Mtu;
        /// <summary>
        /// NetConstants.IF_TYPE_PPP for a dial-up or VPN adapter.
        /// </summary>
        public uint Type;
        public uint TunnelType;
        public uint MediaType;
        public uint PhysicalMediumType;
        public uint AccessType;
        public uint DirectionType;
        public byte InterfaceAndOperStatusFlags;
        public uint OperStatus;
        public uint AdminStatus;
        public uint MediaConnectState;
        public Guid NetworkGuid;
        public uint ConnectionType;
        public ulong TransmitLinkSpeed;
        public ulong ReceiveLinkSpeed;
        public ulong InOctets;
        public ulong InUcastPkts;
        public ulong InNUcastPkts;
        public ulong InDiscards;
        public ulong InErrors;
        public ulong InUnknownProtos;
        public ulong InUcastOctets;
        public ulong InMulticastOctets;
        public ulong InBroadcastOctets;
        public ulong OutOctets;
        public ulong OutUcastPkts;
        public ulong OutNUcastPkts;
        public ulong OutDiscards;
        public ulong OutErrors;
        public ulong OutUcastOctets;
        public ulong OutMulticastOctets;
        public ulong OutBroadcastOctets;
        public ulong OutQLen;
    }
}
