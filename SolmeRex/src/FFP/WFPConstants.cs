/*
 * Numeric constants for Windows Filtering Platform calls: action codes, session and filter flags,
 * the already-exists error code, a default sublayer weight and a condition limit.
 */
namespace SolmeRex.FFP
{
    class WFPConstants
    {

        public const uint FWP_ACTION_FLAG_TERMINATING = 0x00001000;
        /// <summary>
        /// Block and permit both contain the terminating flag 0x1000 in their values: 0x1001 and
        /// 0x1002.
        /// </summary>
        public const uint FWP_ACTION_BLOCK = 0x00001001;
        public const uint FWP_ACTION_PERMIT = 0x00001002;
        public const int FWPM_SESSION_FLAG_DYNAMIC = 0x00000001;
        public const uint FWPM_FILTER_FLAG_CLEAR_ACTION_RIGHT = 0x00000008;
        public const uint FWP_E_ALREADY_EXISTS = 0x80320009;

        public const int SUBLAYER_DEFAULT_WEIGHT = 0x800;
        public const int FFP_MAX_CONDITIONS = 32;
    }
}
