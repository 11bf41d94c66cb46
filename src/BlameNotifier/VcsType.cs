/*
 * The VCS kinds the notifier can run blame against, each backed by an info class and a blame
 * provider.
 */
namespace BelraVex.BlameNotifier
{
    public enum VcsType : uint
    {
        Git,
        Mercurial,
        Svn,
        Perforce,
    }
}
