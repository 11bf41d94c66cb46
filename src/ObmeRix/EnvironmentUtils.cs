using System;
using System.IO;
using System.Reflection;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    public static class EnvironmentUtils
    {
        private static OSFamily CurrentOSFamily =>
            OperatingSystem.IsWindows() ? OSFamily.Windows : OperatingSystem.IsMacOS() ? OSFamily.OSX : OSFamily.Linux;

        /// <summary>
        /// Paths compare ignoring case on Windows and macOS, exactly on Linux.
        /// </summary>
        public static StringComparison OSDependentPathComparisonOption =>
            CurrentOSFamily == OSFamily.Linux ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// The folder of the given assembly, or of this one for null.
        /// </summary>
        public static string GetModuleDirectory(Assembly assembly)
        {
            return Path.GetDirectoryName((assembly ?? typeof(EnvironmentUtils).Assembly).Location);
        }

        /// <summary>
        /// "git" stays "git"; ".exe" is added on Windows only.
        /// </summary>
        public static string GetOSDependentExecutableName(this string name)
        {
            return CurrentOSFamily == OSFamily.Windows ? name + ".exe" : name;
        }
    }
}
