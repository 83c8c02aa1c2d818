/*
 * Data-link address kinds: unicast 0, multicast 1, broadcast 2.
 */
namespace SolmeRex.FFP
{
    internal enum DL_ADDRESS_TYPE
    {
        DlUnicast = 0,
        DlMulticast = 1,
        DlBroadcast = 2
    }
}
