/*
 * Names whether a filter allows or blocks traffic, and which IP version it covers.
 */
namespace SolmeRex.FFP
{
    public enum NetworkFilterPolicy
    {
        Allow,
        Deny
    }

    public enum IPVersion
    {
        IPv4,
        IPv6
    }
}
