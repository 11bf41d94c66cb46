/*
 * Contract for one VCS blame flavour: the executable, its arguments and the regex that parses its
 * lines.
 */
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public interface IBlameFormatProvider
    {
        IVersionControlSystemInfo VcsInfo { get; }
        string CmdArgs { get; }
        /// <summary>
        /// Built as the utility name, a space, then CmdArgs.
        /// </summary>
        string ExecCmd { get; }
        string RegularExpression { get; }
    }
}
