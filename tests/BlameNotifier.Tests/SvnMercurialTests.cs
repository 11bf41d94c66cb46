/*
 * Builds real Subversion and Mercurial repositories in which alice writes a.c and bob changes its
 * second line. AssertEachGetsTheirOwn then checks that each author is mailed only the warning on
 * the line they last changed. The Subversion test runs once without and once with credentials.
 * Mercurial authors carry their addresses in the commit user.
 */
using System.IO;
using System.Linq;
using Xunit;
using static BelraVex.BlameNotifier.Tests.TestSupport;

namespace BelraVex.BlameNotifier.Tests
{
    /// <summary>
    /// alice writes a.c, bob changes its second line; each gets the warning in their own line.
    /// </summary>
    public class SvnMercurialTests
    {
        private static void AssertEachGetsTheirOwn(string repo, string file, params string[] options)
        {
            var report = WriteReport(repo, new Warn(file, 1, "V501"), new Warn(file, 2, "V502"));
            var recipients = WriteFile(repo, "r.txt", "alice alice@x.com", "bob bob@x.com");
            using var smtp = StartSmtp();

            // The VCS options come last, after the report and the -r recipients file.
            var logger = Notify(smtp.Configuration.Port, new[] { report, "-r", recipients }.Concat(options).ToArray());

            Assert.Equal(0, logger.ErrorCode);
            var alice = Body(MailTo(smtp, "alice@x.com"));
            Assert.Contains("V501", alice);
            Assert.DoesNotContain("V502", alice);
            Assert.Contains("V502", Body(MailTo(smtp, "bob@x.com")));
        }

        /// <summary>
        /// The empty InlineData gives an empty credentials array, so that case runs without
        /// --svnUsername and --svnPassword.
        /// </summary>
        [Theory]
        [InlineData()]
        [InlineData("--svnUsername", "alice", "--svnPassword", "secret")]
        public void SubversionBlamesEachUser(params string[] credentials)
        {
            var root = NewFolder();
            var wc = Path.Combine(root, "wc");
            Run(root, "svnadmin", new[] { "create", "repo" });
            Run(root, "svn", new[] { "checkout", "-q", "file://" + Path.Combine(root, "repo"), "wc" });
            var file = WriteFile(wc, "a.c", "one", "two");
            Run(wc, "svn", new[] { "add", "-q", "a.c" });
            // --username sets the recorded author, which blame then reports for that commit's
            // lines.
            Run(wc, "svn", new[] { "commit", "-q", "--username", "alice", "-m", "1" });
            WriteFile(wc, "a.c", "one", "TWO");
            Run(wc, "svn", new[] { "commit", "-q", "--username", "bob", "-m", "2" });

            AssertEachGetsTheirOwn(wc, file, new[] { "-v", "Svn" }.Concat(credentials).ToArray());
        }

        [Fact]
        public void MercurialBlamesEachUser()
        {
            var repo = NewFolder();
            Run(repo, "hg", new[] { "init" });
            var file = WriteFile(repo, "a.c", "one", "two");
            Run(repo, "hg", new[] { "add", "a.c" });
            // Fixed -d dates keep the two commits' order and blame dates the same on every run.
            Run(repo, "hg", new[] { "commit", "-u", "Alice <alice@x.com>", "-d", "2024-03-05 10:00 +0000", "-m", "1" });
            WriteFile(repo, "a.c", "one", "TWO");
            Run(repo, "hg", new[] { "commit", "-u", "Bob <bob@x.com>", "-d", "2024-03-07 10:00 +0000", "-m", "2" });

            AssertEachGetsTheirOwn(repo, file, "-v", "Mercurial");
        }
    }
}
