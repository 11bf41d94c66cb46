using System;
using System.IO;
using BelraVex.PlogConverter;

namespace BelraVex.BlameNotifier
{
    /// <summary>
    /// Messages go to standard output, errors to standard error. ErrorCode is set by the callers.
    /// </summary>
    public class DefaultLogger : ILogger
    {
        public TextWriter Writer => Console.Out;
        public TextWriter ErrorWriter => Console.Error;
        public int ErrorCode { get; set; }

        public void Log(string message)
        {
            Writer.WriteLine(message);
        }

        public void LogError(string message)
        {
            ErrorWriter.WriteLine(message);
        }
    }
}
