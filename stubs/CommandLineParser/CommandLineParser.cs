// Stand-in for the CommandLineArgumentsParser package (namespace CommandLineParser), which no
// registry here serves: only the switch arguments that SolmeRex's Program and ParsingTarget use.
using System;
using System.Collections.Generic;
using System.Reflection;
using CommandLineParser.Arguments;
using CommandLineParser.Exceptions;

namespace CommandLineParser.Arguments
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SwitchArgumentAttribute : Attribute
    {
        public char ShortName { get; }
        public string LongName { get; }
        public bool DefaultValue { get; }

        public SwitchArgumentAttribute(char shortName, string longName, bool defaultValue)
        {
            ShortName = shortName;
            LongName = longName;
            DefaultValue = defaultValue;
        }
    }
}

namespace CommandLineParser.Exceptions
{
    public class CommandLineException : Exception
    {
        public CommandLineException(string message) : base(message) { }
    }
}

namespace CommandLineParser
{
    public class CommandLineParser
    {
        private readonly List<Tuple<SwitchArgumentAttribute, FieldInfo, object>> _switches = new List<Tuple<SwitchArgumentAttribute, FieldInfo, object>>();

        public void ExtractArgumentAttributes(object target)
        {
            foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = field.GetCustomAttribute<SwitchArgumentAttribute>();
                if (attribute == null) continue;
                field.SetValue(target, attribute.DefaultValue);
                _switches.Add(Tuple.Create(attribute, field, target));
            }
        }

        public void ParseCommandLine(string[] args)
        {
            foreach (var arg in args)
            {
                var known = _switches.Find(s => arg == "-" + s.Item1.ShortName || arg == "--" + s.Item1.LongName);
                if (known == null) throw new CommandLineException("Unknown argument: " + arg);
                known.Item2.SetValue(known.Item3, !known.Item1.DefaultValue);
            }
        }
    }
}
