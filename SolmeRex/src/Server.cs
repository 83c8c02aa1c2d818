/*
 * A plain data holder for one server: a prefix and two flags.
 */
namespace SolmeRex
{
    public class Server
    {
        public string prefix;
        public bool pptp;
        public bool available;
    }
}
