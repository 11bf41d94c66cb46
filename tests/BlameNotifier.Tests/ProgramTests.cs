/*
 * Starts the built BlameNotifier.dll through dotnet as a separate process and checks its exit code
 * and its combined stdout and stderr. The tests cover unknown options, each failed argument check,
 * a tool missing from PATH and the licence check. Start replaces PATH for the child process, so a
 * test can hide the tools. Folder, Report and Recipients are written once and shared by every
 * test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraVex.ObmeRix;
using Xunit;
using static BelraVex.BlameNotifier.Tests.TestSupport;

namespace BelraVex.BlameNotifier.Tests
{
    /// <summary>
    /// Runs the program as a user does and reads its exit code and output.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Appends stderr after stdout so an assertion finds a message in either stream.
        /// </summary>
        private static (int ExitCode, string Output) Start(string path, params string[] args)
        {
            var dll = Path.Combine(System.AppContext.BaseDirectory, "BlameNotifier.dll");
            // PATH is overwritten in the child's environment, so the program searches only the
            // directories passed in path.
            var (exitCode, output, errors) = TestSupport.Start(Folder, "dotnet", new[] { dll }.Concat(args), new Dictionary<string, string> { ["PATH"] = path });
            return (exitCode, output + errors);
        }

        private static readonly string Folder = NewFolder();
        private static readonly string Report = WriteReport(Folder);
        private static readonly string Recipients = WriteFile(Folder, "recipients.txt", "John Smith js@x.com");
        /// <summary>
        /// Read after the Folder initializer has already run TestSupport's static constructor, so
        /// this value includes the stubs folder.
        /// </summary>
        private static readonly string FullPath = System.Environment.GetEnvironmentVariable("PATH");

        [Fact]
        public void UnknownArgumentsPrintTheUsage()
        {
            var (exitCode, output) = Start(FullPath, Report, "--VCS", "Git", "--bogus");

            Assert.Equal(1, exitCode);
            Assert.Contains("Incorrect command line arguments.", output);
            Assert.Contains("--recipientsList", output);
        }

        [Theory]
        [InlineData("missing.plog", "Git", "-r", "recipients.txt", "Plog file at the supplied path \"missing.plog\" does not exist")]
        [InlineData("report.plog", "Git", "-r", "missing.txt", "File with recipients at the supplied path \"missing.txt\" does not exist")]
        [InlineData("report.plog", "Git", "--vcsBasedRecipientsList", "", "not supported for current VCS: Git")]
        [InlineData("report.plog", "Perforce", "--vcsBasedRecipientsList", "", "License was not entered.")]
        public void EachArgumentCheckHasItsMessage(string report, string vcs, string option, string value, string message)
        {
            // An empty value marks an option that is a flag and takes no path after it.
            var args = value == "" ? new[] { Path.Combine(Folder, report), "-v", vcs, option }
                                   : new[] { Path.Combine(Folder, report), "-v", vcs, option, Path.Combine(Folder, value) };

            var (exitCode, output) = Start(FullPath, args);

            Assert.Equal(1, exitCode);
            // The expected message names a relative missing file; it is rewritten to the full path
            // the program was actually given.
            Assert.Contains(message.Replace("missing.", Path.Combine(Folder, "missing.")), output);
        }

        [Fact]
        public void AToolMissingFromPathIsReported()
        {
            // The child's PATH holds only a folder that doesn't exist, so the Perforce tool can't
            // be found and the run ends with exit code 1.
            var (exitCode, output) = Start("/nonexistent", Report, "--VCS", "Perforce", "-r", Recipients);

            Assert.Equal(1, exitCode);
            Assert.Contains("Perforce doesn't exist in system variable %PATH%", output);
        }

        [Fact]
        public void TheLicenceCheckRefusesARunWithoutAValidLicence()
        {
            // Report, recipients, server and sender are all given, so the run gets as far as the
            // licence check and stops there.
            var (exitCode, output) = Start(FullPath, Report, "--VCS", "Git", "-r", Recipients, "-x", "127.0.0.1", "-s", "ci@example.com");

            Assert.Equal(1, exitCode);
            Assert.Contains("License was not entered.", output);
            var license = new LicenseInfo();
            // Reloading with this name and serial number leaves the state Invalid.
            license.Reload(new ApplicationSettings { UserName = "user", SerialNumber = "ABCD-EFGH" });
            Assert.Equal(LicenseInfo.RegistrationStates.Invalid, license.RegistrationState);
        }
    }
}
