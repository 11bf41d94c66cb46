/*
 * Describes how to run Perforce annotate with user names, using the p4 utility name from a lazily
 * created PerforceInfo.
 */
using System;
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class PerforceBlame : IBlameFormatProvider
    {
        private Lazy<IVersionControlSystemInfo> _vcsInfo = new Lazy<IVersionControlSystemInfo>(() => new PerforceInfo());
        public IVersionControlSystemInfo VcsInfo => _vcsInfo.Value;

        public string CmdArgs => "annotate -u";
        public string ExecCmd => $@"{VcsInfo.UtilName} {CmdArgs}";
        /// <summary>
        /// The lookbehind needs a digit, a colon and a space just before the match, and only a user
        /// group is captured. Lines parsed with this provider yield no revision or date groups.
        /// </summary>
        public string RegularExpression => @"(?<=\d\:\s)(?'user'\S+)";
    }
}
