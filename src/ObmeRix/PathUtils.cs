using System;
using System.IO;
using System.Linq;

namespace BelraVex.ObmeRix
{
    public static class PathUtils
    {
        public static bool IsPathValid(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }

        /// <summary>
        /// The full path, or null when the path is invalid.
        /// </summary>
        public static string NormalizePath(string path)
        {
            if (!IsPathValid(path))
            {
                return null;
            }

            try
            {
                return Path.GetFullPath(path);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                return null;
            }
        }

        /// <summary>
        /// The path spelled as it stands on disk; the path as given when a part of it does not
        /// exist.
        /// </summary>
        public static string GetCaseSensitivePath(string path)
        {
            var fullPath = NormalizePath(path);
            if (fullPath == null)
            {
                return path;
            }

            var result = Path.GetPathRoot(fullPath);
            foreach (var part in fullPath.Substring(result.Length).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries))
            {
                var exact = Path.Combine(result, part);
                var onDisk = File.Exists(exact) || Directory.Exists(exact)
                    ? exact
                    : Directory.Exists(result)
                        ? Directory.EnumerateFileSystemEntries(result)
                                   .FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
                        : null;
                if (onDisk == null)
                {
                    return path;
                }
                result = onDisk;
            }

            return result;
        }

        /// <summary>
        /// True with the final target of a symbolic link; false and null for anything else.
        /// </summary>
        public static bool TryGetSymLinkTarget(string path, out string target)
        {
            target = null;
            try
            {
                var info = new FileInfo(path);
                if (info.LinkTarget != null)
                {
                    target = info.ResolveLinkTarget(true)?.FullName;
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is UnauthorizedAccessException)
            {
                target = null;
            }

            return target != null;
        }
    }
}
