/*
 * Common enums, interfaces and table-name constants shared across the analyzer code.
 */
using System;
using System.Xml.Serialization;
using System.Web;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;
using System.Net.Mail;
namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Each member is a distinct power of two, so modes can be combined and tested bitwise.
    /// </summary>
    [Flags]
    public enum AnalyzerMode
    {
        Garsanor = 1,
        VivaMP = 2,
        GA = 4,
        OP = 8,
        CS = 16,
        MISRA = 32,
        AUTOSAR = 64,
        OWASP = 128
    }

    [Flags]
    public enum AnalyzerLanguage
    {
        Unknown = 1,
        CCpp = 2,
        Cs = 4,
        Java = 8,
        /// <summary>
        /// Combines the three real languages (2, 4 and 8, so 14) and leaves out Unknown.
        /// </summary>
        AnyPVSLanguage = CCpp | Cs | Java
    }

    public interface IBlockable
    {
        bool IsBlocked { get; }
    }

    public interface IWeighted
    {
        uint Weight { get; }
    }
    /// <summary>
    /// Fixed table names, kept as constants so every reader and writer uses the same strings.
    /// </summary>
    public static class DataTableNames
    {
        public const string MetaTableName = "Solution_Path";
        public const string MessageTableName = "PVS-Studio_Analysis_Log";
    }
}
