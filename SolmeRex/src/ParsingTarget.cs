/*
 * Command-line target for the parser: the 's' / "silent" switch sets SilentStart, with false as
 * its default.
 */
using CommandLineParser.Arguments;

namespace SolmeRex
{
    class ParsingTarget
    {
        [SwitchArgument('s', "silent", false)]
        public bool SilentStart;
    }
}
