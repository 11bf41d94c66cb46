/*
 * Shared helpers for the notifier tests: they create temporary folders, Git repositories and .plog
 * reports, run external tools, start a netDumbster SMTP server on a free port, and run the
 * notifier in-process with a CaptureLogger. The static constructor puts the repository's stubs
 * folder first on PATH before any helper runs, so tools such as p4 resolve to the stubs. Test
 * parallelization is turned off for the assembly; tests change the process PATH and working
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.PlogConverter;
using netDumbster.smtp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelraVex.BlameNotifier.Tests
{
    /// <summary>
    /// One message row of a report; the defaults give a level-1 General V501 that is not a false
    /// alarm and has no CWE.
    /// </summary>
    public record Warn(string File, int Line, string Code = "V501", uint Level = 1, string Analyzer = "General",
                       bool FalseAlarm = false, string Message = "message", string Cwe = "");

    /// <summary>
    /// Keeps output and errors in memory; both writers are guarded by the same lock on Writer, so
    /// lines logged from several notifier tasks don't interleave.
    /// </summary>
    public class CaptureLogger : ILogger
    {
        public TextWriter Writer { get; } = new StringWriter();
        public TextWriter ErrorWriter { get; } = new StringWriter();
        /// <summary>
        /// Read by the tests after a run: 0 when it succeeded and 1 after argument or settings
        /// errors.
        /// </summary>
        public int ErrorCode { get; set; }
        public void Log(string message) { lock (Writer) Writer.WriteLine(message); }
        public void LogError(string message) { lock (Writer) ErrorWriter.WriteLine(message); }
        public string Output => Writer.ToString();
        public string Errors => ErrorWriter.ToString();
    }

    /// <summary>
    /// Repositories, reports and a fake SMTP server for the tests; stubs/ is put on PATH.
    /// </summary>
    public static class TestSupport
    {
        /// <summary>
        /// Set before the static constructor runs, since field initializers come first.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();

        static TestSupport()
        {
            // Prepends stubs so its tools are found before installed ones of the same name; this
            // changes PATH for the whole test process.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoRoot, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        private static string FindRepoRoot()
        {
            var dir = AppContext.BaseDirectory;
            // Walks up from the build output folder until a folder containing stubs is found; if
            // none exists, GetDirectoryName reaches null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        public static string NewFolder()
        {
            // A GUID name gives each call a new empty folder under the temp directory.
            var path = Path.Combine(Path.GetTempPath(), "bn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static (int ExitCode, string Output, string Errors) Start(string folder, string file, IEnumerable<string> args, IDictionary<string, string> env = null)
        {
            var info = new ProcessStartInfo(file) { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in args) info.ArgumentList.Add(arg);
            // Entries in env override the inherited environment variable of the same name for this
            // child only.
            foreach (var pair in env ?? new Dictionary<string, string>()) info.Environment[pair.Key] = pair.Value;
            using var process = Process.Start(info);
            // stdout is read asynchronously while stderr is read to the end, so a child that fills
            // one pipe can't block on it; WithManyUsers depends on this for the long p4 users
            // output.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output.Result, error);
        }

        public static string Run(string folder, string file, IEnumerable<string> args, IDictionary<string, string> env = null)
        {
            var (exitCode, output, errors) = Start(folder, file, args, env);
            // A nonzero exit fails the test with the command line and the tool's stderr.
            Assert.True(exitCode == 0, $"{file} {string.Join(' ', args)}: {errors}");
            return output;
        }

        /// <summary>
        /// Writes each file and commits it as the author on the date, in order.
        /// </summary>
        public static string GitRepo(params (string Author, string Email, DateTime Date, string File, string Text)[] commits)
        {
            var repo = NewFolder();
            Run(repo, "git", new[] { "init", "-q" });
            foreach (var commit in commits)
            {
                File.WriteAllText(Path.Combine(repo, commit.File), commit.Text);
                // The same date, given without an offset, is used for author and committer, so
                // blame reports the given date instead of the time of the run.
                var date = commit.Date.ToString("yyyy-MM-ddTHH:mm:ss");
                var env = new Dictionary<string, string> { ["GIT_AUTHOR_DATE"] = date, ["GIT_COMMITTER_DATE"] = date };
                Run(repo, "git", new[] { "add", commit.File });
                // Name and email are set per command with -c, so no Git config is needed; the file
                // name serves as the commit message.
                Run(repo, "git", new[] { "-c", $"user.name={commit.Author}", "-c", $"user.email={commit.Email}", "commit", "-qm", commit.File }, env);
            }
            return repo;
        }

        public static string WriteReport(string folder, params Warn[] warns)
        {
            var path = Path.Combine(folder, "report.plog");
            // The NewDataSet root holds one meta row with the solution path and one message row
            // per Warn, each listing its projects as App%Lib.
            new XElement("NewDataSet",
                new XElement(DataTableNames.MetaTableName, new XElement("SolutionPath", Path.Combine(folder, "App.sln"))),
                warns.Select(w => new XElement(DataTableNames.MessageTableName,
                    new XElement("Level", w.Level), new XElement("ErrorCode", w.Code), new XElement("Message", w.Message),
                    new XElement("Project", "App%Lib"), new XElement("File", w.File), new XElement("Line", w.Line),
                    new XElement("FalseAlarm", w.FalseAlarm), new XElement("Analyzer", w.Analyzer), new XElement("CWECode", w.Cwe))))
                .Save(path);
            return path;
        }

        public static string WriteFile(string folder, string name, params string[] lines)
        {
            var path = Path.Combine(folder, name);
            // WriteAllLines ends each line with a newline, so recipients and source files get one
            // entry per line.
            File.WriteAllLines(path, lines);
            return path;
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port; the listener is stopped at once so the
            // caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Parses the arguments as Program does, then sends the reports through Notifier to the
        /// given port on this machine.
        /// </summary>
        public static CaptureLogger Notify(int port, params string[] args)
        {
            // Server, port, sender and maxTasks are appended after the caller's arguments.
            var all = args.Concat(new[] { "--server", "127.0.0.1", "--port", port.ToString(), "--sender", "ci@example.com", "--maxTasks", "2" }).ToArray();
            // Parsing must succeed; otherwise the parser's error becomes the failure message.
            Assert.True(Program.AcceptArguments(all, out var options, out var error), error);
            options.ReplaceMaxTasks();
            var logger = new CaptureLogger();
            // The notifier runs in this process, so the returned logger holds all it wrote.
            new Notifier(options, logger).SendReports();
            return logger;
        }

        /// <summary>
        /// Each server gets its own free port; callers dispose it with using.
        /// </summary>
        public static SimpleSmtpServer StartSmtp() => SimpleSmtpServer.Start(FreePort());

        /// <summary>
        /// netDumbster leaves SMTP's doubled leading dots in the body; HTML bodies here hold no "..".
        /// </summary>
        public static string Body(SmtpMessage mail) => mail.MessageParts[0].BodyData.Replace("..", ".");

        /// <summary>
        /// The mail to the address; exactly one is expected.
        /// </summary>
        public static SmtpMessage MailTo(SimpleSmtpServer smtp, string address) =>
            Assert.Single(smtp.ReceivedEmail, mail => mail.ToAddresses.Any(to => to.Address == address));
    }
}
