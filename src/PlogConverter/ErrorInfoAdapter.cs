using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// A warning with the report's display columns beside it.
    /// </summary>
    public class ErrorInfoAdapter
    {
        public ErrorInfoAdapter(ErrorInfo errorInfo)
        {
            ErrorInfo = errorInfo;
        }

        public ErrorInfo ErrorInfo { get; }
        public bool FavIcon { get; set; }
        public int DefaultOrder { get; set; }
    }
}
