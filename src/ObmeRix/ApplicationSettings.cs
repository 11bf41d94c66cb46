/*
 * Shared enums, the serializable settings class read for licensing, and the exception raised when
 * settings cannot be read.
 */
using System;

namespace BelraVex.ObmeRix
{
    internal static class VersionInfo
    {
        public const string Current = "7.38.0.0";
        public const string ShortCurrent = "7.38";
    }
    #region Enums

    public enum IntegratedHelpLanguage
    {
        English = 0,
        Russian = 1
    }

    /// <summary>
    /// Values are seconds. For example, After_5_minutes is 300.
    /// </summary>
    public enum IncrementalAnalysisTimeout
    {
        After_1_minute = 60,
        After_2_minutes = 120,
        After_5_minutes = 300,
        After_10_minutes = 600,
        /// <summary>
        /// A very large seconds value marks "no timeout" instead of a separate flag.
        /// </summary>
        No_timeout = 999999
    }

    public enum SaveModifiedLogStates
    {
        Ask_Always,
        Yes,
        No
    }

    /// <summary>
    /// Values are seconds, as in IncrementalAnalysisTimeout.
    /// </summary>
    public enum AnalysisTimeout
    {
        After_10_minutes = 600,
        After_30_minutes = 1800,
        After_60_minutes = 3600,
        No_timeout = 999999
    }

    public enum PreprocessorEnum
    {
        /// <summary>
        /// The only negative value, used when no known preprocessor applies.
        /// </summary>
        Unknown = -1,
        VisualCPP = 0,
        Clang = 1,
        VisualCPPAfterClang = 2,
        BorlandCpp = 3,
        MicrosoftClang = 4,
        gcc = 5,
        keil5arm = 6,
        iar_arm = 7,
        ClangCL = 8,
        ti_arm_cgt = 9,
        c6000 = 10,
    }

    ///<summary> Preprocessors that can be set via the settings </summary>
    public enum PreprocessorOptions
    {
        VisualCPP = 0,
        Clang = 1,
        VisualCPPAfterClang = 2
    }

    public enum MisraCppVersion
    {
        /// <summary>
        /// Each value is the standard's year, so casting to int gives the year.
        /// </summary>
        MISRA_Cpp_2008 = 2008
    }

    public enum MisraCVersion
    {
        MISRA_C_2023 = 2023,
        MISRA_C_2012 = 2012,
    }

    public enum AnalysisStage
    {
        Intermodular,
        Analysis,
        UpdateTotalTasks
    }

    public enum IncrementalDepthLevels
    {
        Preserve_Current_Levels,
        Show_Level1_Only,
        Show_Level1_and_Level2,
        Show_All_Levels
    }

    public enum DependencyCacheTrackingMode
    {
        Disabled,
        ModifiedFilesOnly,
        ModifiedAndWarningsContainingFiles
    }

    public enum FilteredOutMessagesSavingMode
    {
        None,
        OnlySuppressed,
        OnlyFalseAlarms,
        SuppressedAndFalseAlarms,
        All,
    }

    public enum CppAnalysisRunMode
    {
        AnalysisCanceled,
        Default,
        FirstRun,
        MergeRun,
        SecondRun
    }

    public enum TraceMode
    {
        Off,
        Information,
        Verbose
    }

    /// <summary>
    /// A parameterless callback type in this namespace, separate from System.Action.
    /// </summary>
    public delegate void Action();

    #endregion

    /// <summary>
    /// The settings file's contents, written and read with XmlSerializer.
    /// </summary>
    [Serializable]
    public class ApplicationSettings
    {
        /// <summary>
        /// Default to empty strings so an unset field is never null after construction.
        /// </summary>
        public string UserName { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        /// <summary>
        /// Error codes separated by spaces.
        /// </summary>
        public string DisableDetectableErrors { get; set; } = string.Empty;
    }

    /// <summary>
    /// A settings file that can't be read; its message is shown to the user as it is.
    /// </summary>
    public class SettingsLoadException : Exception
    {
        /// <summary>
        /// Keeps the original failure as the inner exception, while Main logs only the message.
        /// </summary>
        public SettingsLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
