using System;
using System.IO;
using System.Linq;
using Xunit;
using static BelraVex.BlameNotifier.Tests.TestSupport;

namespace BelraVex.BlameNotifier.Tests
{
    public class GitNotifierTests
    {
        /// <summary>
        /// John Smith wrote a.c ten days ago, Ann Lee changed its second line yesterday.
        /// </summary>
        private static string TwoAuthorRepo(params (string, string, DateTime, string, string)[] more) =>
            GitRepo(new[] { ("John Smith", "js@x.com", DateTime.Now.AddDays(-10), "a.c", "one\ntwo\nthree\n"),
                            ("Ann Lee", "ann@x.com", DateTime.Now.AddDays(-1), "a.c", "one\nTWO\nthree\n") }.Concat(more).ToArray());

        [Fact]
        public void EachUserGetsTheirOwnWarnings()
        {
            var repo = TwoAuthorRepo(("Pat O'Neil", "pat@x.com", DateTime.Now, "b.c", "x\n"), ("Ann Lee", "ann@x.com", DateTime.Now, "b.c", "x\ny\n"));
            var (a, b) = (Path.Combine(repo, "a.c"), Path.Combine(repo, "b.c"));
            var report = WriteReport(repo, new Warn(a, 1, "V501"), new Warn(a, 2, "V502"), new Warn(a, 3, "V503"),
                                     new Warn(b, 1, "V601"), new Warn(b, 2, "V602"));
            // The first name differs from the blamed one only in case.
            var recipients = WriteFile(repo, "recipients.txt", "john smith js@x.com", "Ann Lee ann@x.com", "*Boss boss@x.com");
            using var smtp = StartSmtp();

            var logger = Notify(smtp.Configuration.Port, report, "--VCS", "Git", "-r", recipients);

            var john = Body(MailTo(smtp, "js@x.com"));
            Assert.Contains("V501", john);
            Assert.Contains("V503", john);
            Assert.DoesNotContain("V502", john);
            var ann = Body(MailTo(smtp, "ann@x.com"));
            Assert.Contains("V502", ann);
            // Git's blame line for O'Neil doesn't match the pattern; the file's next warning still counts.
            Assert.Contains("V602", ann);
            Assert.Contains("Regular expression doesn't match the blame format", logger.Errors);
            Assert.Contains("ANN LEE", Body(MailTo(smtp, "boss@x.com")));
            Assert.Equal(3, smtp.ReceivedEmailCount);
        }

        [Fact]
        public void TheRecipientsFileMarksVipsAndSkipsComments()
        {
            var folder = NewFolder();
            var list = Notifier.ReadRecipientsList(WriteFile(folder, "r.txt", "# team", "", "John Smith  js@x.com", "*Boss One boss@x.com", "Chief chief@x.com *"));

            Assert.Equal("js@x.com", Assert.Single(list[Notifier.RecipientType.User], pair => pair.Key == "John Smith").Value);
            Assert.Equal(new[] { "Boss One", "Chief" }, list[Notifier.RecipientType.Vip].Keys.OrderBy(key => key));

            var logger = Notify(FreePort(), WriteReport(folder), "-v", "Git", "-r", WriteFile(folder, "bad.txt", "John js@x.com", "", "no address"));
            Assert.Equal(1, logger.ErrorCode);
            Assert.Contains("Check the line 3", logger.Errors);
        }

        [Fact]
        public void TheFullReportListsProblemsBeforeUsers()
        {
            var repo = TwoAuthorRepo();
            var a = Path.Combine(repo, "a.c");
            var outside = WriteFile(NewFolder(), "o.c", "x");
            var missing = Enumerable.Range(0, 6).Select(i => new Warn(Path.Combine(repo, $"m{i}.c"), 1, "V70" + i));
            var report = WriteReport(repo, missing.Concat(new[] { new Warn(a, 1, "V501"), new Warn(a, 99, "V599"), new Warn(outside, 1, "V801") }).ToArray());
            using var smtp = StartSmtp();

            var logger = Notify(smtp.Configuration.Port, report, "-v", "Git", "-r", WriteFile(repo, "r.txt", "*Boss boss@x.com"));

            var body = Body(MailTo(smtp, "boss@x.com"));
            Assert.Equal(5, body.Split("doesn&#39;t exist").Length - 1);
            var order = new[] { "There are other files that were not found: 1", "Blame has exited with non-zero code",
                                "MESSAGES WITH NO BLAME INFORMATION", "V801", "MESSAGES FOR <font color=\"blue\" face=\"Arial\">JOHN SMITH" }.Select(text => body.IndexOf(text)).ToList();
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(index => index), order);
            Assert.Contains($"Blame report for file \"{a}\" doesn't contain line 99", logger.Errors);
        }

        [Fact]
        public void SortByDateGivesASectionPerDateAfterTheUndated()
        {
            // Git's blame pattern takes the date-like text of line 3 for the date, which doesn't parse.
            var repo = GitRepo(("John Smith", "js@x.com", new DateTime(2024, 3, 5), "a.c", "one\ntwo\nsee 11-22-33\n"),
                               ("Ann Lee", "ann@x.com", new DateTime(2024, 3, 7), "a.c", "one\nTWO\nsee 11-22-33\n"));
            var a = Path.Combine(repo, "a.c");
            var revision = Run(repo, "git", new[] { "log", "-1", "--format=%h" }).Trim().ToUpper();
            using var smtp = StartSmtp();

            Notify(smtp.Configuration.Port, WriteReport(repo, new Warn(a, 1), new Warn(a, 2), new Warn(a, 3, "V503")), "-v", "Git", "--sortByDate",
                   "-r", WriteFile(repo, "r.txt", "*Boss boss@x.com"));

            var body = Body(MailTo(smtp, "boss@x.com"));
            var order = new[] { "MESSAGES WITH NO DATE", "V503", new DateTime(2024, 3, 7).ToShortDateString(), $"ANN LEE</font>, REV: {revision}",
                                new DateTime(2024, 3, 5).ToShortDateString(), "JOHN SMITH</font>, REV: " }.Select(text => body.IndexOf(text)).ToList();
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(index => index), order);
        }

        [Fact]
        public void DaysKeepOnlyRecentWarnings()
        {
            var repo = TwoAuthorRepo();
            var a = Path.Combine(repo, "a.c");
            using var smtp = StartSmtp();

            Notify(smtp.Configuration.Port, WriteReport(repo, new Warn(a, 1, "V501"), new Warn(a, 2, "V502")), "-v", "Git", "--days", "5",
                   "-r", WriteFile(repo, "r.txt", "John Smith js@x.com", "Ann Lee ann@x.com", "*Boss boss@x.com"));

            Assert.DoesNotContain(smtp.ReceivedEmail, mail => mail.ToAddresses.Any(to => to.Address == "js@x.com"));
            Assert.Contains("Analyzer warnings for the last 5 days", Body(MailTo(smtp, "ann@x.com")));
            var boss = Body(MailTo(smtp, "boss@x.com"));
            Assert.Contains("V502", boss);
            Assert.DoesNotContain("V501", boss);
        }

        [Fact]
        public void MailsCarryTheSubjectAndAttachments()
        {
            var repo = TwoAuthorRepo();
            var report = WriteReport(repo, new Warn(Path.Combine(repo, "a.c"), 1), new Warn(WriteFile(repo, "App.sln", ""), 0, "V81a", Analyzer: "Unknown"));
            var recipients = WriteFile(repo, "r.txt", "John Smith js@x.com");
            var attachment = WriteFile(repo, "notes.txt", "notes");
            using var smtp = StartSmtp();

            Notify(smtp.Configuration.Port, report, "-v", "Git", "-r", recipients);
            Assert.EndsWith("for Solution: App", smtp.ReceivedEmail[0].Headers["Subject"]);

            smtp.ClearReceivedEmail();
            var logger = Notify(smtp.Configuration.Port, report, "-v", "Git", "-r", recipients, "--messageSubject", "Weekly",
                                "--messageAttachment", $"{attachment},{Path.Combine(repo, "gone.txt")}");
            var mail = MailTo(smtp, "js@x.com");
            Assert.Equal("Weekly", mail.Headers["Subject"]);
            Assert.Contains("notes.txt", mail.Data);
            Assert.Contains($"File \"{Path.Combine(repo, "gone.txt")}\" does not exist.", logger.Errors);

            var refused = Notify(FreePort(), report, "-v", "Git", "-r", recipients);
            Assert.Equal(1, refused.ErrorCode);
            Assert.Contains("Failure sending mail", refused.Errors);
        }

        [Fact]
        public void ProgressTellsEachStepAndUsersMissingFromTheList()
        {
            var repo = TwoAuthorRepo();
            var a = Path.Combine(repo, "a.c");
            using var smtp = StartSmtp();

            var logger = Notify(smtp.Configuration.Port, WriteReport(repo, new Warn(a, 1), new Warn(a, 2)), "-v", "Git", "--progress",
                                "-r", WriteFile(repo, "r.txt", "John Smith js@x.com"));

            foreach (var line in new[] { "Found 2 messages", $"1/1: {a}", "Found 2 users", "Warning. User: Ann Lee is not in the recipient list.",
                                         "sent to user: \"John Smith <js@x.com>\"" })
            {
                Assert.Contains(line, logger.Output);
            }
        }
    }
}
