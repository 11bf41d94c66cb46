/*
 * Maps a VcsType to the matching IVersionControlSystemInfo, mirroring the switch that picks blame
 * providers.
 */
using System;

namespace BelraVex.BlameNotifier.VCS
{
    class VcsInfoFactory
    {
        /// <summary>
        /// Returns a new instance on each call. Values outside the four handled cases throw
        /// NotImplementedException with the type's name in the message.
        /// </summary>
        public static IVersionControlSystemInfo GetInstance(VcsType vcs)
        {
            switch (vcs)
            {
                case VcsType.Git:
                    return new GitInfo();
                case VcsType.Svn:
                    return new SvnInfo();
                case VcsType.Mercurial:
                    return new MercurialInfo();
                case VcsType.Perforce:
                    return new PerforceInfo();
                default:
                    throw new NotImplementedException("Vcs type \"" + Enum.GetName(typeof(VcsType), vcs) + "\" not supported");
            }
        }
    }
}
