/*
 * Supplies the Perforce executable name for the current OS and its VcsType. It has no metadata
 * directory, shown by an empty name.
 */
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier.VCS
{
    public class PerforceInfo : IVersionControlSystemInfo
    {
        public string MetadataDirName => string.Empty;
        public string UtilName => "p4".GetOSDependentExecutableName();
        public VcsType Vcs => VcsType.Perforce;
    }
}
