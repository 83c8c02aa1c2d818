/*
 * Thrown by NetworkFilterBuilder.GetResult when IsValid fails.
 */
namespace SolmeRex.FFP.Exceptions
{
    public class InvalidNetworkFilterException : System.Exception
    {
        public InvalidNetworkFilterException()
        {

        }
    }
}
