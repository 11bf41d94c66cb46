/*
 * Supplies Git's executable name for the current OS, its metadata directory, and its VcsType.
 */
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier.VCS
{
    public class GitInfo : IVersionControlSystemInfo
    {
        public string MetadataDirName => ".git";
        public string UtilName => "git".GetOSDependentExecutableName();
        public VcsType Vcs => VcsType.Git;
    }
}
