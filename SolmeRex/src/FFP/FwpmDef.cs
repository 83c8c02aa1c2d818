/*
 * Managed mirrors of Windows Filtering Platform management structs that describe filters, filter
 * conditions, providers and sublayers for native calls. FWPM_FILTER0 nests the display, blob,
 * value and action types, and reaches its conditions through a raw pointer, so the caller must set
 * up that unmanaged memory. Field order and packing must match the native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace SolmeRex.FFP
{
    internal struct FWPM_ACTION0
    {
        public uint type;

        public FWPM_ACTION0_Union Union;

        /// <summary>
        /// Both GUIDs share offset 0, so only one holds a meaningful value at a time.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct FWPM_ACTION0_Union
        {
            [FieldOffset(0)]
            public GUID filterType;
            [FieldOffset(0)]
            public GUID calloutKey;
        }
    }

    internal struct FWPM_DISPLAY_DATA0
    {
        /// <summary>
        /// Marshaled as pointers to null-terminated UTF-16 text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public String description;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FWPM_FILTER0
    {
        public GUID filterKey;
        public FWPM_DISPLAY_DATA0 displayData;
        public uint flags;
        /// <summary>
        /// Raw pointer to a GUID, so zero passes no provider.
        /// </summary>
        public IntPtr providerKey;
        public FWP_BYTE_BLOB providerData;
        public GUID layerKey;
        public GUID subLayerKey;
        public FWP_VALUE0 weight;
        public uint numFilterConditions;
        /// <summary>
        /// Points to numFilterConditions consecutive FWPM_FILTER_CONDITION0 entries in unmanaged
        /// memory.
        /// </summary>
        public IntPtr filterCondition;
        public FWPM_ACTION0 action;
        public FWPM_FILTER0_Union Union;
        public IntPtr reserved;
        public ulong filterId;
        public FWP_VALUE0 effectiveWeight;

        [StructLayout(LayoutKind.Explicit)]
        public struct FWPM_FILTER0_Union
        {
            /// <summary>
            /// rawContext and providerContextKey overlap, so writing one overwrites the start of
            /// the other.
            /// </summary>
            [FieldOffset(0)]
            public UInt64 rawContext;
            [FieldOffset(0)]
            public UnalignedGUID providerContextKey;
        }
    };

    /// <summary>
    /// Pack 4 limits field alignment to 4 bytes, which decides where conditionValue starts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
    internal struct FWPM_FILTER_CONDITION0
    {
        public GUID fieldKey;
        public FWP_MATCH_TYPE matchType;
        public FWP_CONDITION_VALUE0 conditionValue;
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
    internal struct FWPM_PROVIDER0
    {
        public GUID providerKey;

        public FWPM_DISPLAY_DATA0 displayData;
        public uint flags;
        public FWP_BYTE_BLOB providerData;

        [MarshalAs(UnmanagedType.LPWStr)]
        public String serviceName;
    };

    [StructLayout(LayoutKind.Sequential)]
    internal struct FWPM_SUBLAYER0
    {
        public GUID subLayerKey;
        public FWPM_DISPLAY_DATA0 displayData;
        public uint flags;
        public IntPtr providerKey;

        public FWP_BYTE_BLOB providerData;
        public UInt16 weight;
    };
}
