/*
 * Returns the blame-format provider for a given VcsType, so callers get the blame command and the
 * output-parsing regex for that tool from one switch.
 */
using System;

namespace BelraVex.BlameNotifier.BlameFormats
{
    public class BlameFormatFactory
    {
        /// <summary>
        /// Only the Svn provider receives options, which may be null. Any value outside the four
        /// handled cases, such as an integer cast to VcsType, throws NotImplementedException.
        /// </summary>
        public static IBlameFormatProvider GetInstance(VcsType vcs, CmdOptionsBlameNotifier options = null)
        {
            switch (vcs)
            {
                case VcsType.Git:
                    return new GitBlame();
                case VcsType.Svn:
                    return new SvnBlame(options);
                case VcsType.Mercurial:
                    return new MercurialBlame();
                case VcsType.Perforce:
                    return new PerforceBlame();
                default:
                    throw new NotImplementedException("Blame type \"" + Enum.GetName(typeof(VcsType), vcs) + "\" not supported");
            }
        }
    }
}
