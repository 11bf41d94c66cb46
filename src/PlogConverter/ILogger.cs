/*
 * Logging contract with separate normal and error writers plus a settable error code, and the enum
 * of error-code mappings.
 */
using System.IO;

namespace BelraVex.PlogConverter
{
    public enum ErrorCodeMapping
    {
        CWE,
        MISRA,
        OWASP,
        AUTOSAR
    }

    public interface ILogger
    {
        TextWriter Writer { get; }
        TextWriter ErrorWriter { get; }
        /// <summary>
        /// Settable, and Main returns this value as the process exit code.
        /// </summary>
        int ErrorCode { get; set; }

        void Log(string message);
        void LogError(string message);
    }
}
