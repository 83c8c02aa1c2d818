/*
 * Constants for the IP Helper interface-table calls: string and physical address sizes, a
 * one-element array size, the PPP interface type and the success code 0.
 */
namespace SolmeRex.FFP
{
    class NetConstants
    {
        public const int IF_MAX_STRING_SIZE = 256;
        public const int IF_MAX_PHYS_ADDRESS_LENGTH = 32;
        public const int ANY_SIZE = 1;
        public const int IF_TYPE_PPP = 23;
        public const uint NO_ERROR = 0;
    }
}
