// Stand-in for the one call of CommandLineParser 1.9 that Program makes, ParseArgumentsStrict.
// CommandLineParser 2.9.1, which is served, lacks it: this hands the parsing to 2.9.1 and fills
// the options object it is given.
using System;

namespace CommandLine
{
    public static class ParserStrictExtensions
    {
        /// <summary>
        /// True when the arguments parse into options; otherwise onFail is called and the result
        /// is false.
        /// </summary>
        public static bool ParseArgumentsStrict<T>(this Parser parser, string[] args, T options, Action onFail) where T : new()
        {
            var parsed = parser.ParseArguments(() => options, args).Tag == ParserResultType.Parsed;
            if (!parsed)
            {
                onFail?.Invoke();
            }

            return parsed;
        }
    }
}
