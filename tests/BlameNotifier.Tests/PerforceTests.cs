/*
 * Runs the notifier against the p4 stub on a Git repository holding two commits to a.c, one commit
 * without a valid address and 2000 empty commits by other authors. One test passes a recipients
 * file and checks that each author gets only the warning on a line they last changed, and that the
 * missing blame date is logged. The other builds recipients from the VCS user list, first alone
 * and then merged with a file, while running from inside the repository. Repo and Report are
 * static, so both tests share one repository and one report.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using static BelraVex.BlameNotifier.Tests.TestSupport;

namespace BelraVex.BlameNotifier.Tests
{
    /// <summary>
    /// stubs/p4 answers from a Git repository; a Perforce user is the local part of the address.
    /// </summary>
    public class PerforceTests
    {
        private static readonly string Repo = WithManyUsers(GitRepo(("John Smith", "js@x.com", DateTime.Now.AddDays(-10), "a.c", "one\ntwo\n"),
                                                                    ("Ann Lee", "ann@x.com", DateTime.Now.AddDays(-1), "a.c", "one\nTWO\n"),
                                                                    ("No Mail", "nomail", DateTime.Now, "b.c", "x\n")));
        private static readonly string Report = WriteReport(Repo, new Warn(Path.Combine(Repo, "a.c"), 1, "V501"),
                                                            new Warn(Path.Combine(Repo, "a.c"), 2, "V502"));

        /// <summary>
        /// Adds empty commits by 2000 more authors, so that "p4 users" prints more than a pipe buffer holds.
        /// </summary>
        private static string WithManyUsers(string repo)
        {
            // Full ref name of the checked-out branch, used as the ref that fast-import appends
            // commits to.
            var branch = Run(repo, "git", new[] { "symbolic-ref", "HEAD" }).Trim();
            // "reset" with "from branch^0" starts the import at the current tip, so the new
            // commits follow the existing history instead of replacing it.
            var stream = new StringBuilder($"reset {branch}\nfrom {branch}^0\n\n");
            for (var i = 0; i < 2000; i++)
            {
                // Each commit has an empty data block and no file changes, so the blame of a.c and
                // b.c stays as it was.
                stream.Append($"commit {branch}\ncommitter Developer {i} <dev{i}@x.com> {DateTimeOffset.Now.ToUnixTimeSeconds()} +0000\ndata 0\n\n");
            }
            var file = WriteFile(NewFolder(), "users.txt", stream.ToString());
            // The stream goes through sh so the file can be redirected into git's stdin, which Run
            // can't do with arguments alone.
            Run(repo, "sh", new[] { "-c", "git fast-import --quiet < \"$0\"", file });
            return repo;
        }

        [Fact]
        public void PerforceBlamesEachUserWithoutDates()
        {
            using var smtp = StartSmtp();

            var logger = Notify(smtp.Configuration.Port, Report, "-v", "Perforce", "--sortByDate",
                                "-r", WriteFile(Repo, "r.txt", "js js@x.com", "ann ann@x.com"));

            var john = Body(MailTo(smtp, "js@x.com"));
            Assert.Contains("V501", john);
            Assert.DoesNotContain("V502", john);
            Assert.Contains("V502", Body(MailTo(smtp, "ann@x.com")));
            Assert.Contains("No access to blame date in 'Perforce'", logger.Output);
        }

        [Fact]
        public void PerforceUsersAreMergedWithTheRecipientsFile()
        {
            // The VCS-based list is read while the working directory is the repository; the
            // finally block restores the old directory so later tests aren't affected.
            var folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Repo;
            try
            {
                using var smtp = StartSmtp();
                var logger = Notify(smtp.Configuration.Port, Report, "-v", "Perforce", "--vcsBasedRecipientsList");

                Assert.Contains("V501", Body(MailTo(smtp, "js@x.com")));
                Assert.Contains("V502", Body(MailTo(smtp, "ann@x.com")));
                // The nomail commit yields a user string without an address, which is logged as an
                // error and gets no mail.
                Assert.Contains("Unable to obtain user and email info from the following string: nomail <nomail>", logger.Errors);

                // Clears the first run's mail so MailTo and the count below see only the second
                // run.
                smtp.ClearReceivedEmail();
                Notify(smtp.Configuration.Port, Report, "-v", "Perforce", "--vcsBasedRecipientsList",
                       "-r", WriteFile(Repo, "r.txt", "JS other@x.com", "*boss boss@x.com"));

                Assert.Contains("V501", Body(MailTo(smtp, "other@x.com")));
                Assert.Contains("V502", Body(MailTo(smtp, "ann@x.com")));
                Assert.Contains("V501", Body(MailTo(smtp, "boss@x.com")));
                Assert.Equal(3, smtp.ReceivedEmailCount);
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
        }
    }
}
