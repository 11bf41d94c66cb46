/*
 * Describes how to run Mercurial blame and parse each output line into user, revision and date,
 * with the utility name coming from a lazily created MercurialInfo.
 */
using System;
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class MercurialBlame : IBlameFormatProvider
    {
        private Lazy<IVersionControlSystemInfo> _vcsInfo = new Lazy<IVersionControlSystemInfo>(() => new MercurialInfo());
        public IVersionControlSystemInfo VcsInfo => _vcsInfo.Value;

        public string CmdArgs => "blame -w -u -d -q -n";
        public string ExecCmd => $@"{VcsInfo.UtilName} {CmdArgs}";
        /// <summary>
        /// Expects user, then a numeric revision, then a date with '/', '-' or '.' separators, then
        /// a colon. This is the order the -u, -n and -d flags put in front of each line.
        /// </summary>
        public string RegularExpression => @"^\s*(?'user'\w[\w\-.\s]*)\s+(?'revision'\d+)\s+(?'date'\d{2,4}[\/\-\.]\d{2,4}[\/\-\.]\d{2,4})\s*:";
    }
}
