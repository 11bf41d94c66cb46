/*
 * Describes how to run git blame and how to pull revision, user and date out of each output line.
 * The GitInfo behind VcsInfo is created on first access.
 */
using System;
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class GitBlame : IBlameFormatProvider
    {
        private Lazy<IVersionControlSystemInfo> _vcsInfo = new Lazy<IVersionControlSystemInfo>(() => new GitInfo());
        public IVersionControlSystemInfo VcsInfo => _vcsInfo.Value;

        public string CmdArgs => "blame -v -w --date=short";
        public string ExecCmd => $@"{VcsInfo.UtilName} {CmdArgs}";
        /// <summary>
        /// An optional caret before the revision allows boundary-commit lines. Text after the
        /// revision up to '(' is skipped. The user is the text inside the parentheses before a
        /// digit-dash-digit-dash-digit date, which is the form --date=short prints.
        /// </summary>
        public string RegularExpression => @"^\s*(\^)?(?'revision'\w[\w]*)\s+(.[^\(]+)?\((?'user'\w[\w\-\@.\s()\:]*)\s+(?'date'\d{2,4}\-\d{2,4}\-\d{2,4})";
    }
}
