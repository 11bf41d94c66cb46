using System;
using System.IO;
using Xunit;
using static BelraVex.BlameNotifier.Tests.TestSupport;

namespace BelraVex.BlameNotifier.Tests
{
    public class GitNotifierTests
    {
        [Fact]
        public void EachUserGetsTheirOwnWarnings()
        {
            var repo = GitRepo(("John Smith", "js@x.com", DateTime.Now.AddDays(-10), "a.c", "one\ntwo\nthree\n"),
                               ("Ann Lee", "ann@x.com", DateTime.Now.AddDays(-1), "a.c", "one\nTWO\nthree\n"));
            var file = Path.Combine(repo, "a.c");
            var report = WriteReport(repo, new Warn(file, 1, "V501"), new Warn(file, 2, "V502"), new Warn(file, 3, "V503"));
            var recipients = WriteFile(repo, "recipients.txt", "John Smith js@x.com", "Ann Lee ann@x.com", "*Boss boss@x.com");
            using var smtp = StartSmtp();

            var logger = Notify(smtp.Configuration.Port, report, "--VCS", "Git", "-r", recipients);

            Assert.Equal(0, logger.ErrorCode);
            var john = Body(MailTo(smtp, "js@x.com"));
            Assert.Contains("V501", john);
            Assert.Contains("V503", john);
            Assert.DoesNotContain("V502", john);
            Assert.Contains("V502", Body(MailTo(smtp, "ann@x.com")));
            Assert.Contains("JOHN SMITH", Body(MailTo(smtp, "boss@x.com")));
        }
    }
}
