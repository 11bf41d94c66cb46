/*
 * Per-VCS facts: the executable to run, the metadata directory name, and which VcsType it is.
 */
namespace BelraVex.BlameNotifier.VCS
{
    public interface IVersionControlSystemInfo
    {
        string UtilName { get; }
        string MetadataDirName { get; }
        VcsType Vcs { get; }
    }
}
