using System.IO;
using System.Linq;

namespace SolmeRex.Supporting
{
    public static class StringExtensions
    {
        /// <summary>
        /// Path.Combine of the string and the parts.
        /// </summary>
        public static string Combine(this string path, params string[] parts)
        {
            return Path.Combine(new[] { path }.Concat(parts).ToArray());
        }
    }
}
