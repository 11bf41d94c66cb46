using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraVex.BlameNotifier.BlameFormats;
using CommandLine.Text;

namespace BelraVex.BlameNotifier
{
    /// <summary>
    /// The command line of BlameNotifier: the report is the first plain value.
    /// </summary>
    public class CmdOptionsBlameNotifier
    {
        [Value(0, MetaName = "report", HelpText = "Path to the analyzer's XML report.")]
        public string PlogPath { get; set; }

        [Option('v', "VCS", Required = true, HelpText = "Version control system: Git, Svn, Mercurial or Perforce.")]
        public VcsType Vcs { get; set; }

        [Option('r', "recipientsList", HelpText = "File of recipients, one \"name email\" a line; '*' marks a VIP.")]
        public string RecipientsListPath { get; set; }

        [Option("vcsBasedRecipientsList", HelpText = "Take the recipients from the version control system (Perforce only).")]
        public bool VCSBasedRecipientsList { get; set; }

        [Option('t', "srcRoot", HelpText = "Source root that replaces the \"|?|\" marker in the report's paths.")]
        public string SrcRoot { get; set; }

        [Option('a', "analyzer", Separator = ';', HelpText = "Analyzers and levels to keep, e.g. \"GA:1,2;64:1\".")]
        public IList<string> AnalyzerLevelFilter { get; set; }

        [Option('d', "excludedCodes", Separator = ',', HelpText = "Error codes to leave out, e.g. \"V501,V502\".")]
        public IList<string> DisabledErrorCodes { get; set; }

        [Option('c', "settings", HelpText = "Settings file whose disabled codes are left out as well.")]
        public string SettingsPath { get; set; }

        [Option('x', "server", HelpText = "SMTP server.")]
        public string SmtpServer { get; set; }

        [Option('p', "port", Default = 25u, HelpText = "SMTP port.")]
        public uint SmtpPort { get; set; }

        [Option('s', "sender", HelpText = "Sender's e-mail address.")]
        public string SmtpSender { get; set; }

        [Option('l', "login", HelpText = "SMTP login.")]
        public string SmtpLogin { get; set; }

        [Option('w', "password", HelpText = "SMTP password.")]
        public string SmtpPassword { get; set; }

        [Option("ssl", HelpText = "Connect to the SMTP server with SSL.")]
        public bool EnableSSL { get; set; }

        [Option("days", HelpText = "Only warnings in lines changed in the last N days.")]
        public int LastDays { get; set; }

        [Option("sortByDate", HelpText = "Sort the full report by the date of change.")]
        public bool SortByDate { get; set; }

        [Option("progress", HelpText = "Print the progress.")]
        public bool Progress { get; set; }

        [Option('m', "maxTasks", HelpText = "Blame processes and mails at once; the processor count when under 1.")]
        public int MaxTasks { get; set; }

        [Option("svnUsername", HelpText = "Subversion user name.")]
        public string SvnUsername { get; set; }

        [Option("svnPassword", HelpText = "Subversion password.")]
        public string SvnPassword { get; set; }

        [Option("messageSubject", HelpText = "Subject of the mails.")]
        public string MessageSubject { get; set; }

        [Option("messageAttachment", Separator = ',', HelpText = "Files to attach to the mails.")]
        public IList<string> MessageAttachment { get; set; }

        /// <summary>
        /// The usage text, built from the options above.
        /// </summary>
        public string GetUsage()
        {
            using (var parser = new Parser(settings => settings.HelpWriter = null))
            {
                var result = parser.ParseArguments<CmdOptionsBlameNotifier>(new[] { "--help" });
                return HelpText.AutoBuild(result, help =>
                {
                    help.AddPreOptionsLine("Usage: BlameNotifier <report> --VCS <Git|Svn|Mercurial|Perforce> --recipientsList <file> --server <SMTP server> --sender <address> [options]");
                    return help;
                }, example => example);
            }
        }

        /// <summary>
        /// The task scheduler and ConcurrentDictionary need at least one task.
        /// </summary>
        public void ReplaceMaxTasks()
        {
            if (MaxTasks < 1)
            {
                MaxTasks = Environment.ProcessorCount;
            }
        }

        public bool IsValidPlogPath() => File.Exists(PlogPath);

        public bool IsValidRecipientsListPath() => File.Exists(RecipientsListPath);

        /// <summary>
        /// Only Perforce lists its users.
        /// </summary>
        public bool IsAutoRecipientsListSupported() => Vcs == VcsType.Perforce;

        /// <summary>
        /// True when the VCS's tool is found in a folder of PATH.
        /// </summary>
        public bool IsBlameConsist()
        {
            var utilName = BlameFormatFactory.GetInstance(Vcs, this).VcsInfo.UtilName;
            return (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
                   .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                   .Any(folder => File.Exists(Path.Combine(folder, utilName)));
        }
    }
}
