/*
 * Win32 constants: the NT authentication service code 10 and the success code 0.
 */
namespace SolmeRex.FFP
{
    class Win32Constants
    {
        public const uint RPC_C_AUTHN_WINNT = 10;
        public const uint ERROR_SUCCESS = 0;
    }
}
