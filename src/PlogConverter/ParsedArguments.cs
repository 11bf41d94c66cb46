using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    public class RenderInfo
    {
        /// <summary>
        /// Replaces the "|?|" marker in the report's paths.
        /// </summary>
        public string SrcRoot { get; set; }
        public bool NoHelp { get; set; }
    }

    /// <summary>
    /// What to render and how to filter the warnings.
    /// </summary>
    public class ParsedArguments
    {
        public RenderInfo RenderInfo { get; set; }
        public ISet<LogRenderType> RenderTypes { get; set; }
        public ISet<ErrorCodeMapping> ErrorCodeMappings { get; set; }
        /// <summary>
        /// The levels kept for each analyzer; null or empty keeps them all.
        /// </summary>
        public IDictionary<AnalyzerType, ISet<uint>> LevelMap { get; set; }
        public IList<string> DisabledErrorCodes { get; set; }
        public string SettingsPath { get; set; }
        public IList<string> ExcludePaths { get; set; }
        public string OutputNameTemplate { get; set; }
    }
}
