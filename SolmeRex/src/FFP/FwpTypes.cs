/*
 * Managed layouts of Windows Filtering Platform value types for passing to native code. Field
 * order, sizes and packing must match the native structs, because the marshaler copies them field
 * by field.
 */
using System;
using System.Runtime.InteropServices;

namespace SolmeRex.FFP
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct FWP_BYTE_ARRAY16
    {
        /// <summary>
        /// ByValArray embeds the bytes in the struct, and the array must hold exactly 16 elements
        /// when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
        public byte[] byteArray16;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct FWP_BYTE_ARRAY6
    {
        /// <summary>
        /// Six inline bytes, the size of an Ethernet MAC address.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
        public byte[] byteArray6;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct FWP_BYTE_BLOB
    {
        /// <summary>
        /// data points to size bytes of unmanaged memory. Marshaling copies only the pointer, so
        /// that memory must stay valid for the native call.
        /// </summary>
        public UInt32 size;
        public IntPtr data;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct FWP_RANGE0
    {
        public FWP_VALUE0 valueLow;
        public FWP_VALUE0 valueHigh;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct FWP_TOKEN_INFORMATION
    {
        /// <summary>
        /// Each count gives how many entries sit at the pointer that follows it.
        /// </summary>
        public uint sidCount;
        public IntPtr sids;

        public uint restrictedSidCount;
        public IntPtr restrictedSids;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FWP_V4_ADDR_AND_MASK
    {
        public UInt32 addr;
        public UInt32 mask;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FWP_V6_ADDR_AND_MASK
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
        public byte[] addr;

        /// <summary>
        /// Number of leading bits of addr that form the network part.
        /// </summary>
        public byte prefixLength;
    }
}
