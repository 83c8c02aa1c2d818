/*
 * Declares the Windows Filtering Platform calls from fwpuclnt.dll that open an engine session,
 * group changes in transactions, and add or remove providers, sublayers and filters.
 */
using System;
using System.Runtime.InteropServices;

namespace SolmeRex.FFP
{
    /// <summary>
    /// The Windows Filtering Platform's management functions; each returns 0 or an error code.
    /// </summary>
    internal static class WFPNativeMethods
    {
        /// <summary>
        /// The engine reads session; engineHandle receives the handle that every other call here
        /// takes, until FwpmEngineClose0 releases it.
        /// </summary>
        [DllImport("fwpuclnt.dll", CharSet = CharSet.Unicode)]
        public static extern uint FwpmEngineOpen0(string serverName, uint authnService, IntPtr authIdentity, ref FWPM_SESSION0 session, ref IntPtr engineHandle);

        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmEngineClose0(IntPtr engineHandle);

        /// <summary>
        /// Changes made after Begin take effect only on Commit; Abort discards them.
        /// </summary>
        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmTransactionBegin0(IntPtr engineHandle, uint flags);

        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmTransactionCommit0(IntPtr engineHandle);

        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmTransactionAbort0(IntPtr engineHandle);

        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmProviderAdd0(IntPtr engineHandle, ref FWPM_PROVIDER0 provider, IntPtr sd);

        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmProviderDeleteByKey0(IntPtr engineHandle, ref GUID key);

        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmSubLayerAdd0(IntPtr engineHandle, ref FWPM_SUBLAYER0 subLayer, IntPtr sd);

        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmSubLayerDeleteByKey0(IntPtr engineHandle, ref GUID key);

        /// <summary>
        /// id receives the filter's runtime id, which is the value FwpmFilterDeleteById0 takes to
        /// remove the filter.
        /// </summary>
        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmFilterAdd0(IntPtr engineHandle, ref FWPM_FILTER0 filter, IntPtr sd, ref ulong id);

        [DllImport("fwpuclnt.dll")]
        public static extern uint FwpmFilterDeleteById0(IntPtr engineHandle, ulong id);

        /// <summary>
        /// appId receives a pointer to memory allocated by the platform, holding the application id
        /// for the given executable path.
        /// </summary>
        [DllImport("fwpuclnt.dll", CharSet = CharSet.Unicode)]
        public static extern uint FwpmGetAppIdFromFileName0(string fileName, ref IntPtr appId);
    }
}
