/*
 * Contract for rendering an analysis log into an output format, and the enums for path
 * transformation and render types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

namespace BelraVex.PlogConverter
{
    public enum TransformationMode
    {
        toRelative,
        toAbsolute
    }

    public interface IPlogRenderer
    {
        event System.EventHandler<RenderCompleteEventArgs> RenderComplete;

        String LogExtension { get; }
        RenderInfo RenderInfo { get; }
        IEnumerable<ErrorInfoAdapter> Errors { get; }
        IEnumerable<ErrorCodeMapping> ErrorCodeMappings { get; }
        /// <summary>
        /// The stream may be omitted. The RenderComplete event lets callers react once output is
        /// written.
        /// </summary>
        void Render(Stream writer = null);
    }
}

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Each Description holds the suffix added to the output file name for that render type. For
    /// example, GitLab output ends in ".gitlab.json".
    /// </summary>
    public enum LogRenderType
    {
        [Description(".html")]
        Html,
        /// <summary>
        /// FullHtml has an empty suffix, so no suffix is appended.
        /// </summary>
        [Description("")]
        FullHtml,
        /// <summary>
        /// Totals and TeamCity use suffixes that include an underscore and the ".txt" extension,
        /// rather than a bare extension.
        /// </summary>
        [Description("_totals.txt")]
        Totals,
        [Description(".txt")]
        Txt,
        [Description(".csv")]
        Csv,
        [Description(".plog")]
        Plog,
        [Description(".tasks")]
        TaskList,
        [Description("_TeamCity.txt")]
        TeamCity,
        [Description(".sarif")]
        Sarif,
        [Description(".json")]
        JSON,
        [Description(".misra-compliance.html")]
        MisraCompliance,
        [Description(".gitlab.json")]
        GitLab,
        [Description(".defectdojo.json")]
        DefectDojo,
        [Description(".markdown")]
        Markdown,
    }
}
