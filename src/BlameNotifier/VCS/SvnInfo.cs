/*
 * Supplies Subversion's executable name for the current OS, its metadata directory, and its
 * VcsType.
 */
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier.VCS
{
    public class SvnInfo : IVersionControlSystemInfo
    {
        public string MetadataDirName => ".svn";
        public string UtilName => "svn".GetOSDependentExecutableName();
        public VcsType Vcs => VcsType.Svn;
    }
}
