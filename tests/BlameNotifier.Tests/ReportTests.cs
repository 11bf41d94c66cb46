/*
 * Tests how the notifier reads a .plog report and what it does with the warnings before and after
 * mailing. One test runs the whole notifier with every filter option and checks which warnings
 * reach the mail. Others check level-filter and settings-file errors, the columns GetErrors reads,
 * and the HTML the report renderer writes. Render is the shared helper that turns ErrorInfo values
 * into an HTML page in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.PlogConverter;
using Xunit;
using static BelraVex.BlameNotifier.Tests.TestSupport;

namespace BelraVex.BlameNotifier.Tests
{
    public class ReportTests
    {
        [Fact]
        public void TheReportIsFilteredBeforeItIsMailed()
        {
            // One commit by John Smith owns all six lines, so every warning that passes the
            // filters goes to js.
            var repo = GitRepo(("John Smith", "js@x.com", DateTime.Now, "a.c", "1\n2\n3\n4\n5\n6\n"));
            var file = "|?|/a.c";
            // Each warning after V501 is built to be dropped by one filter: level 2 and the
            // Garsanor analyzer fall outside -a GA:1;OP:1, V504 is marked as a false alarm, V505
            // is named by -d and V506 by the settings file.
            var report = WriteReport(repo, new Warn(file, 1, "V501"), new Warn(file, 2, "V502", Level: 2),
                                     new Warn(file, 3, "V503", Analyzer: "Garsanor"), new Warn(file, 4, "V504", FalseAlarm: true),
                                     new Warn(file, 5, "V505"), new Warn(file, 6, "V506"));
            var settings = WriteFile(repo, "settings.xml",
                "<ApplicationSettings><DisableDetectableErrors>V506</DisableDetectableErrors></ApplicationSettings>");
            var recipients = WriteFile(repo, "recipients.txt", "John Smith js@x.com");
            using var smtp = StartSmtp();

            Notify(smtp.Configuration.Port, report, "-v", "Git", "-r", recipients, "-t", repo, "-a", "GA:1;OP:1", "-d", "V505", "-c", settings);

            var body = Body(MailTo(smtp, "js@x.com"));
            // The -t folder replaces the |?| prefix of the warning's path, so the body shows a.c
            // under repo with its line number.
            Assert.Contains(Path.Combine(repo, "a.c") + ":1", body);
            foreach (var dropped in new[] { "V502", "V503", "V504", "V505", "V506" })
            {
                Assert.DoesNotContain(dropped, body);
            }
        }

        [Theory]
        [InlineData("XX:1", "Unknown analyzer \"XX\" in the level filter \"XX:1\".")]
        [InlineData("GA", "The level filter \"GA\" names no level.")]
        [InlineData("GA:1,a", "Level \"a\" in the level filter \"GA:1,a\" is not a number.")]
        public void ABadLevelFilterSaysWhatIsWrong(string filter, string message)
        {
            // The parser is first checked directly; then a full run must stop with exit code 1 and
            // log the same message.
            Assert.False(Utils.TryParseLevelFilters(new[] { filter }, new Dictionary<AnalyzerType, ISet<uint>>(), out var error));
            Assert.Equal(message, error);

            var folder = NewFolder();
            // No SMTP server is started on this port; only the error path is checked.
            var logger = Notify(FreePort(), WriteReport(folder), "-v", "Git", "-r", WriteFile(folder, "r.txt", "a a@x.com"), "-a", filter);
            Assert.Equal(1, logger.ErrorCode);
            Assert.Contains(message, logger.Errors);
        }

        [Fact]
        public void AnUnreadableSettingsFileIsAnError()
        {
            var folder = NewFolder();
            // The root element is never closed, so the XML can't be parsed.
            var settings = WriteFile(folder, "settings.xml", "<ApplicationSettings>");

            var logger = Notify(FreePort(), WriteReport(folder), "-v", "Git", "-r", WriteFile(folder, "r.txt", "a a@x.com"), "-c", settings);

            Assert.Equal(1, logger.ErrorCode);
            Assert.Contains($"Unable to load the settings file \"{settings}\"", logger.Errors);
            // Only the message is logged; no stack trace line, which starts with "   at ", may
            // appear.
            Assert.DoesNotContain("   at ", logger.Errors);
        }

        [Fact]
        public void GetErrorsReadsEachColumnAndTheSolutionFile()
        {
            var folder = NewFolder();
            var report = WriteReport(folder, new Warn("a.c", 7, "V501", 2, "Optimization", true, "text", "CWE-476"), new Warn("App.sln", 0, "V81a"));
            // Only the second warning has level 1, so this removes its Level element to show that
            // a missing level reads as 0.
            File.WriteAllText(report, File.ReadAllText(report).Replace("<Level>1</Level>", ""));

            var errors = Utils.GetErrors(report, out var solution).ToList();

            var first = errors[0].ErrorInfo;
            Assert.Equal(("a.c", 7, "V501", 2u, AnalyzerType.Optimization, true, "text", 476u),
                         (first.FileName, first.LineNumber, first.ErrorCode, first.Level, first.AnalyzerType, first.FalseAlarmMark, first.Message, first.CweId));
            // The Project column App%Lib is split at % into two project names.
            Assert.Equal(new[] { "App", "Lib" }, first.ProjectNames);
            Assert.Equal(0u, errors[1].ErrorInfo.Level);
            Assert.Equal("App.sln", solution);
        }

        private static string Render(params ErrorInfo[] errors)
        {
            var parsedArgs = new ParsedArguments { RenderInfo = new RenderInfo() };
            var output = new MemoryStream();
            // Each ErrorInfo is wrapped in an adapter; the HTML renderer writes the page into the
            // memory stream, which is then read back as UTF-8.
            new PlogRenderFactory(parsedArgs, errors.Select(e => new ErrorInfoAdapter(e)), null).GetRenderService(LogRenderType.Html).Render(output);
            return Encoding.UTF8.GetString(output.ToArray());
        }

        [Fact]
        public void WarningsRenderAsAMessagesTable()
        {
            var html = Render(new ErrorInfo("a < b", "/src/a.c", "App") { LineNumber = 12, ErrorCode = "V501", CweId = 476 });

            Assert.Contains("MESSAGES</caption>", html);
            Assert.Contains("/src/a.c:12", html);
            Assert.Contains($"<a href=\"{ErrorCodeUrlHelper.GetVivaUrlCode("V501", false)}\">V501</a>", html);
            Assert.Contains("<a href=\"https://cwe.mitre.org/data/definitions/476.html\">CWE-476</a>", html);
            // The message text is HTML-encoded, so '<' appears as &lt;.
            Assert.Contains("a &lt; b", html);
            Assert.EndsWith("</body></html>", html);
            // With no warnings the page says so and has no messages table.
            Assert.Contains("No Messages Generated", Render());
            Assert.DoesNotContain("MESSAGES", Render());
        }
    }
}
