/*
 * Overlays a 64-bit interface LUID with accessors that read and write its three bit fields without
 * disturbing the others.
 */
using System;
using System.Runtime.InteropServices;

namespace SolmeRex.FFP
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct NET_LUID
    {
        /// <summary>
        /// Value and Info share offset 0, so writing either one changes the other.
        /// </summary>
        [FieldOffset(0)]
        public UInt64 Value;

        [FieldOffset(0)]
        public NET_LUID_Bitvector Info;

        public struct NET_LUID_Bitvector
        {
            public UInt64 bitvector;

            public UInt64 Reserved
            {
                // Bits 0 to 23. The setter masks the new value and keeps the upper bits.
                get { return bitvector & 0x0000000000FFFFFF; }
                set { bitvector = (value & 0x0000000000FFFFFF) | (bitvector & ~(UInt64)0x0000000000FFFFFF); }
            }

            public UInt64 NetLuidIndex
            {
                // Bits 24 to 47. Division by 2^24 works as a right shift, so index 5 with IfType 6
                // gives Value 0x0006000005000000.
                get { return (bitvector & 0x0000FFFFFF000000) / 0x1000000; }
                set { bitvector = ((value * 0x1000000) & 0x0000FFFFFF000000) | (bitvector & ~(UInt64)0x0000FFFFFF000000); }
            }

            public UInt64 IfType
            {
                get { return (bitvector & 0xFFFF000000000000) / 0x1000000000000; }
                // Multiplying by 2^48 drops any bits of value above the lowest 16 under the
                // default unchecked arithmetic, so the lower 48 bits survive.
                set { bitvector = (value * 0x1000000000000) | (bitvector & ~(UInt64)0xFFFF000000000000); }
            }
        };
    };
}
