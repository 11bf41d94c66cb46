/*
 * Supplies Mercurial's executable name for the current OS, its metadata directory, and its
 * VcsType.
 */
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier.VCS
{
    public class MercurialInfo : IVersionControlSystemInfo
    {
        public string MetadataDirName => ".hg";
        public string UtilName => "hg".GetOSDependentExecutableName();
        public VcsType Vcs => VcsType.Mercurial;
    }
}
