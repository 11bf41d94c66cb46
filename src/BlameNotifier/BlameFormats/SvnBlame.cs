/*
 * Describes how to run svn blame, optionally with login arguments built from the options, and
 * parses revision, user and date from each output line.
 */
using System;
using BelraVex.BlameNotifier.VCS;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class SvnBlame : IBlameFormatProvider
    {
        private Lazy<IVersionControlSystemInfo> _vcsInfo = new Lazy<IVersionControlSystemInfo>(() => new SvnInfo());
        public IVersionControlSystemInfo VcsInfo => _vcsInfo.Value;

        /// <summary>
        /// Stays empty unless the options exist and both the username and the password are
        /// non-blank. Supplying only one of them adds no login arguments at all.
        /// </summary>
        private string loginArgs = "";
        public SvnBlame(CmdOptionsBlameNotifier cmdOptions = null)
        {
            if (cmdOptions != null && !String.IsNullOrWhiteSpace(cmdOptions.SvnPassword) && !String.IsNullOrWhiteSpace(cmdOptions.SvnUsername))
            {
                loginArgs = $"--username {QuoteArgument(cmdOptions.SvnUsername)} --password {QuoteArgument(cmdOptions.SvnPassword)}";
            }
        }

        /// <summary>
        /// Wraps the value in double quotes and escapes inner quotes with a backslash. For example,
        /// ab"c becomes "ab\"c". A null value becomes an empty quoted string.
        /// </summary>
        private static string QuoteArgument(string value) => "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";

        /// <summary>
        /// With empty loginArgs this reads "blame  -v -x -w ", with a double space and a trailing
        /// space.
        /// </summary>
        public string CmdArgs => "blame " + loginArgs + " -v -x -w ";
        public string ExecCmd => $@"{VcsInfo.UtilName} {CmdArgs}";
        /// <summary>
        /// The revision may carry a leading 'r'. The user runs up to the single space before a date
        /// with '/', '-' or '.' separators.
        /// </summary>
        public string RegularExpression => @"^\s*(?'revision'r?\d+)\s+(?'user'\w[\w\-.\s]*)\s(?'date'\d{2,4}[\/\-\.]\d{2,4}[\/\-\.]\d{2,4})";
    }
}
