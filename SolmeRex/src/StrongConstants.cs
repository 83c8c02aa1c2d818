/*
 * API version sent with each login request and stored in Settings after a successful login; it is
 * a static field, not a const.
 */
namespace SolmeRex
{
    public static class StrongConstants
    {
        public static int CURRENT_API_VERSION = 5;
    }
}
