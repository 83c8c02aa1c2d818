/*
 * P/Invoke declarations into Iphlpapi.dll. GetIfTable2 allocates an interface table that must
 * later be released with FreeMibTable, and ConvertInterfaceIndexToLuid maps an interface index to
 * its LUID.
 */
using System;
using System.Runtime.InteropServices;

namespace SolmeRex.FFP
{
    class NetNativeMethods
    {
        [DllImport("Iphlpapi.dll")]
        public static extern uint GetIfTable2(ref IntPtr Table);

        [DllImport("Iphlpapi.dll")]
        public static extern void FreeMibTable(IntPtr Memory);

        [DllImport("Iphlpapi.dll")]
        public static extern uint ConvertInterfaceIndexToLuid(uint InterfaceIndex, ref NET_LUID InterfaceLuid);
    }
}
