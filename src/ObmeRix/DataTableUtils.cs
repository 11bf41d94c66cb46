using System;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    public static class DataTableUtils
    {
        /// <summary>
        /// The values that identify a warning, apart from its code hashes.
        /// </summary>
        public static object[] GetPrimaryKey(ErrorInfo errorInfo)
        {
            return new object[]
            {
                errorInfo.Level, errorInfo.AnalyzerType, errorInfo.CweId, errorInfo.LineNumber,
                errorInfo.ErrorCode, errorInfo.SastId, errorInfo.Message, errorInfo.FileName
            };
        }
    }
}
