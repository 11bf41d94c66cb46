/*
 * Reads analyzer warnings from a report file, finds who last changed each warned line by running a
 * version-control blame command once per file, and mails HTML reports. SendReports drives the run.
 * It builds renderer arguments, loads recipients from a list file and/or the VCS, and reads and
 * filters the warnings. It then calls ParseBlameInfoFromWarns, which runs the blame commands as
 * parallel tasks and sorts the warnings into four outcome bags. The blamed warnings are grouped by
 * user, and by date and user|revision when sorting by date. Each listed user is mailed their own
 * rendered report in parallel over one shared SmtpClient. VIP recipients then get one combined
 * report. The exceptions that SendReports catches are logged, and Logger.ErrorCode is set instead
 * of letting them escape.
 */
using Newtonsoft.Json.Linq;
using BelraVex.BlameNotifier.BlameFormats;
using BelraVex.PlogConverter;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static BelraVex.BlameNotifier.LinqExtensions;

namespace BelraVex.BlameNotifier
{
    /// <summary>
    /// Every method reads the options object given to the constructor. Logger may be null, so most
    /// logging goes through null-conditional calls.
    /// </summary>
    public class Notifier
    {

        /// <summary>
        /// Matches recipient pairs by name alone, so that Intersect treats a recipient and a blamed
        /// user as the same person even when their address values differ.
        /// </summary>
        private class RecipientsDictionaryKeyEqualityComparator : IEqualityComparer<KeyValuePair<string, string>>
        {
            public bool Equals(KeyValuePair<string, string> lhs, KeyValuePair<string, string> rhs)
            {
                // Keys are compared case-insensitively under the current culture, and GetHashCode
                // below hashes the key the same way, as Intersect hashes before it compares.
                return string.Equals(lhs.Key, rhs.Key, StringComparison.CurrentCultureIgnoreCase);
            }

            public int GetHashCode(KeyValuePair<string, string> obj)
            {
                return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Key);
            }
        }

        /// <summary>
        /// User recipients are mailed only their own warnings. Vip recipients get the combined
        /// report of everything.
        /// </summary>
        public enum RecipientType : byte { User, Vip }

        /// <summary>
        /// The largest number of not-found and external-blame entries that TruncateWarnings keeps
        /// before it collapses the rest into one summary warning.
        /// </summary>
        private const uint MaxMetaWarnsCount = 5;
        /// <summary>
        /// Only a starting capacity for dictionaries and lists, not a limit on their size.
        /// </summary>
        private const int InitialCapacity = 50;
        /// <summary>
        /// Concurrency level used for both task schedulers and for the userReports dictionary. It
        /// is copied once, in the constructor.
        /// </summary>
        private readonly int MaxTasks;
        public CmdOptionsBlameNotifier OptionsBlameNotifier { get; private set; }
        public ILogger Logger { get; private set; }

        /// <summary>
        /// MaxTasks is read from the options here, so later changes to that property on the options
        /// object are not seen.
        /// </summary>
        public Notifier(CmdOptionsBlameNotifier optionsBlameNotifier, ILogger logger)
        {
            OptionsBlameNotifier = optionsBlameNotifier;
            Logger = logger;
            MaxTasks = optionsBlameNotifier.MaxTasks;
        }

        /// <summary>
        /// For each inner exception, logs every exception that FromHierarchy yields along the
        /// InnerException chain and sets ErrorCode to 1. With no Logger it does nothing at all.
        /// </summary>
        private void LogAggregateException(AggregateException e)
        {
            if (Logger != null)
            {
                foreach (var exception in e.InnerExceptions)
                {
                    foreach (var item in exception.FromHierarchy(ex => ex.InnerException))
                    {
                        Logger.LogError(item.ToString());
                        Logger.ErrorCode = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a warning with the blame line's user, revision and date. Date is null when the
        /// date text matched none of ParsingFormatConstants.DateFormats.
        /// </summary>
        public struct ErrorInfoBlame
        {
            public ErrorInfoBlame(ErrorInfoAdapter err, string user, DateTime? date, string revision) :
                this()
            {
                Error = err;
                User = user;
                Date = date;
                Revision = revision;
            }

            public DateTime? Date { get; }
            public string User { get; }
            public string Revision { get; }
            public ErrorInfoAdapter Error { get; }
        }

        /// <summary>
        /// Attaches each configured file that exists. Blank entries are skipped. A missing file or
        /// a path that throws is logged and skipped, so one bad attachment never stops the mail
        /// from being sent. Relative paths are resolved by GetFullPath against the process's
        /// current directory.
        /// </summary>
        private void AddAttachementFiles(ref MailMessage mailMessage)
        {
            if (mailMessage is null || OptionsBlameNotifier.MessageAttachment is null || OptionsBlameNotifier.MessageAttachment.Count == 0)
            {
                return;
            }

            foreach (var file in OptionsBlameNotifier.MessageAttachment)
            {
                if (string.IsNullOrWhiteSpace(file))
                {
                    continue;
                }

                try
                {
                    string normalizedFilename = Path.GetFullPath(file);
                    if (File.Exists(normalizedFilename))
                    {
                        mailMessage.Attachments.Add(new Attachment(normalizedFilename));
                    }
                    else
                    {
                        Logger?.LogError($"File \"{normalizedFilename}\" does not exist.");
                    }
                }
                catch (Exception ex)
                {
                    Logger?.LogError($"Attachment error: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Runs "p4 users" and returns every stdout line unparsed. If p4 cannot be started,
        /// Process.Start throws a Win32Exception, which reaches the general handler in SendReports.
        /// </summary>
        private static IEnumerable<string> GetPerforceRecepientsFromCmd()
        {
            var result = new List<string>();
            using (var process = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    FileName = "p4",
                    Arguments = "users"
                }
            })
            {
                process.Start();
                // Stdout is read to its end before the process is waited on, so output bigger than
                // the pipe buffer can't make p4 block.
                string buffer;
                while ((buffer = process.StandardOutput.ReadLine()) != null)
                {
                    result.Add(buffer);
                }
                process.WaitForExit();
            }

            return result;
        }

        /// <summary>
        /// When only one side is non-null, that same dictionary instance is returned unchanged. The
        /// ArgumentNullException thrown for two nulls is an ArgumentException, so SendReports logs
        /// only its message.
        /// </summary>
        private static Dictionary<RecipientType, Dictionary<string, string>> MergeRecepientsLists(
            Dictionary<RecipientType, Dictionary<string, string>> recipientsFromFile,
            Dictionary<RecipientType, Dictionary<string, string>> recipientsFromVCS)
        {
            // Both are null when no recipients file exists at the configured path and VCS-based
            // recipients are turned off.
            if (recipientsFromFile is null && recipientsFromVCS is null)
            {
                throw new ArgumentNullException("Both lists of recipients to merge are equal to null.");
            }

            Dictionary<RecipientType, Dictionary<string, string>> mergeResult;

            if (recipientsFromFile is null)
            {
                mergeResult = recipientsFromVCS;
            }
            else if (recipientsFromVCS is null)
            {
                mergeResult = recipientsFromFile;
            }
            else
            {
                // The key kept is the spelling from the group's first pair. For example, file
                // "Ann" -> a@x and VCS "ann" -> b@y give one entry, "Ann" -> a@x.
                mergeResult = new Dictionary<RecipientType, Dictionary<string, string>>();
                foreach (var type in Enum.GetValues(typeof(RecipientType)).Cast<RecipientType>())
                {
                    // Both sources must hold an entry for every RecipientType, or the indexer
                    // throws KeyNotFoundException. When a name appears in both, the file's address
                    // wins, because the file's pairs come first in Concat; names are grouped ignoring
                    // case, as both lists hold them.
                    mergeResult.Add(type, recipientsFromFile[type]
                                            .Concat(recipientsFromVCS[type])
                                            .GroupBy(kv => kv.Key, StringComparer.CurrentCultureIgnoreCase)
                                            .ToDictionary(g => g.Key,
                                                          g => g.First().Value,
                                                          StringComparer.CurrentCultureIgnoreCase));
                }
            }

            return mergeResult;
        }


        /// <summary>
        /// A line is used only when both patterns match it; otherwise it is logged and skipped.
        /// Only the User dictionary is filled. The Vip entry stays present but empty, which
        /// MergeRecepientsLists and SendReports need because they index by type.
        /// </summary>
        private Dictionary<RecipientType, Dictionary<string, string>> GetListOfPerforceRecepients()
        {
            var userRegex = new Regex(ParsingFormatConstants.PerforceUserPattern);
            var emailRegex = new Regex(ParsingFormatConstants.PerforceMailPattern);

            // One dictionary is created for every RecipientType up front, so the indexers here and
            // in SendReports never hit a missing key.
            var types = Enum.GetValues(typeof(RecipientType)).Cast<RecipientType>().ToArray();
            var result = new Dictionary<RecipientType, Dictionary<string, string>>(types.Length);

            foreach (var type in types)
            {
                result.Add(type, new Dictionary<string, string>(InitialCapacity, StringComparer.CurrentCultureIgnoreCase));
            }

            foreach (var line in GetPerforceRecepientsFromCmd())
            {
                var userMatch = userRegex.Match(line);
                var emailMatch = emailRegex.Match(line);

                if (!userMatch.Success || !emailMatch.Success)
                {
                    Logger?.LogError($"Unable to obtain user and email info from the following string: {line}");
                    continue;
                }

                var user = userMatch.Groups["user"].Value.Trim();
                var email = emailMatch.Groups["email"].Value.Trim();

                // The first line for a name wins, with names compared ignoring case. A later "ANN"
                // line does not replace "ann".
                if (!result[RecipientType.User].ContainsKey(user))
                {
                    result[RecipientType.User].Add(user, email);
                }
            }

            return result;
        }

        /// <summary>
        /// Only VcsType.Perforce is supported. Any other VCS throws InvalidOperationException, and
        /// SendReports logs only its message.
        /// </summary>
        private Dictionary<RecipientType, Dictionary<string, string>> GetRecipientsFromVCS()
        {
            if (OptionsBlameNotifier.Vcs == VcsType.Perforce)
            {
                return GetListOfPerforceRecepients();
            }

            throw new InvalidOperationException($"The automatic obtaining of a recipients list is not supported for current VCS: {OptionsBlameNotifier.Vcs}");
        }

        public static Dictionary<RecipientType, Dictionary<string, string>> ReadRecipientsList(string path)
        {
            var recipientRegex = new Regex(ParsingFormatConstants.RecipientPattern);
            var types = Enum.GetValues(typeof(RecipientType)).Cast<RecipientType>().ToArray();
            var result = new Dictionary<RecipientType, Dictionary<string, string>>(types.Length);

            foreach (var type in types)
            {
                result.Add(type, new Dictionary<string, string>(InitialCapacity, StringComparer.CurrentCultureIgnoreCase));
            }

            var lines = File.ReadAllLines(path);
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                // The '#' test runs on the untrimmed line, so "  # note" is not treated as a
                // comment and must match the pattern.
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                {
                    continue;
                }

                var match = recipientRegex.Match(line);
                if (!match.Success)
                {
                    throw new InvalidOperationException($"Recipients list has been written incorrectly. Check the line {i + 1} in the file \"{path}\".");
                }

                var user = match.Groups["user"].Value.Trim();
                var email = match.Groups["email"].Value.Trim();

                // A line is Vip when any group named in StarGroupNames took part in the match and
                // captured exactly "*", compared ordinally. A group that did not take part has
                // Success false and does not count.
                var recipientType = ParsingFormatConstants.StarGroupNames.Any(name =>
                {
                    var group = match.Groups[name];
                    return group.Success && string.Equals(group.Value, "*", StringComparison.Ordinal);
                })
                ? RecipientType.Vip
                : RecipientType.User;

                // Within one type, the first entry for a name wins, ignoring case. The same name
                // can still appear in both User and Vip, because they are separate dictionaries.
                if (!result[recipientType].ContainsKey(user))
                {
                    result[recipientType].Add(user, email);
                }
            }

            return result;
        }

        private static DataSet ReadPlog(string path)
        {
            var errors = new DataSet();
            errors.ReadXml(path);
            return errors;
        }

        /// <summary>
        /// Groups the warnings by file name and starts one task per file on a scheduler built with
        /// MaxTasks. Each task runs blame once and looks up every warning's line in the blame
        /// output. A missing file yields one synthetic not-found warning. A failed blame run yields
        /// one external-error warning. Warnings from files whose blame did not succeed also go to
        /// the no-blame bag. The bags are returned directly and are complete once WaitAll returns.
        /// </summary>
        public (IEnumerable<ErrorInfoBlame> BlameInfo,
            IEnumerable<ErrorInfoAdapter> NoBlameInfo,
            IEnumerable<ErrorInfoAdapter> FileNotFound,
            IEnumerable<ErrorInfoAdapter> BlameExternal) ParseBlameInfoFromWarns(IEnumerable<ErrorInfoAdapter> plogErrors)
        {
            var fileNotFoundErrorsBag = new ConcurrentBag<ErrorInfoAdapter>();
            var blameExternalErrorsBag = new ConcurrentBag<ErrorInfoAdapter>();
            var noBlameInfoErrorsBag = new ConcurrentBag<ErrorInfoAdapter>();
            var blameInfoErrorsBag = new ConcurrentBag<ErrorInfoBlame>();

            var blameFormat = BlameFormatFactory.GetInstance(OptionsBlameNotifier.Vcs, OptionsBlameNotifier);
            // The default comparer is ordinal and case-sensitive, so two spellings of the same
            // path form two groups and are blamed twice. Each LinkedList keeps the file's warnings
            // in input order.
            var uniqueFilesWithErrors = new Dictionary<string, LinkedList<ErrorInfoAdapter>>(InitialCapacity);

            foreach (var error in plogErrors)
            {
                if (!uniqueFilesWithErrors.ContainsKey(error.ErrorInfo.FileName))
                {
                    uniqueFilesWithErrors.Add(error.ErrorInfo.FileName, new LinkedList<ErrorInfoAdapter>());
                }

                uniqueFilesWithErrors[error.ErrorInfo.FileName].AddLast(error);
            }

            // Progress counter shared by all tasks and incremented with Interlocked in each task's
            // finally block.
            var curr = 0;
            // Every file task is queued to a LimitedConcurrencyLevelTaskScheduler created with
            // MaxTasks.
            var factory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(MaxTasks));
            var tasks = new List<Task>(uniqueFilesWithErrors.Count);
            // One Regex, built from the blame format's pattern, is shared by all tasks. Regex
            // matching on a shared instance is thread-safe.
            var regex = new Regex(blameFormat.RegularExpression);
            tasks.AddRange(uniqueFilesWithErrors.Select(pair => factory.StartNew(() =>
            {
                // errors is what the finally block moves into noBlameInfoErrorsBag. It holds the
                // whole group until the blame run succeeds, then becomes an empty list. So a
                // missing file's warnings land in the no-blame bag as well as producing the single
                // not-found entry.
                var errors = pair.Value;
                try
                {
                    var errorMessage = new StringBuilder();
                    List<string> blameReport = new List<string>();
                    // The key goes through PathUtils.GetCaseSensitivePath and, if
                    // TryGetSymLinkTarget yields a target, is replaced by that target. displayPath
                    // keeps the key as given, with quote characters trimmed from both ends, for
                    // use in messages.
                    var normalizePath = PathUtils.GetCaseSensitivePath(pair.Key);
                    var displayPath = pair.Key.Trim('\"');
                    PathUtils.TryGetSymLinkTarget(normalizePath, out var pathForSymLink);
                    normalizePath = pathForSymLink ?? normalizePath;
                    if (!File.Exists(normalizePath))
                    {
                        var firstError = pair.Value.First();
                        // The synthetic warning takes the first warning's project names joined
                        // with '%' (projects A and B give "A%B"), its FavIcon and its
                        // DefaultOrder.
                        var errInfo = new ErrorInfo("File \"" + displayPath + "\" doesn't exist.",
                                                    displayPath,
                                                    string.Join("%", firstError.ErrorInfo.ProjectNames.ToArray()));
                        var fileNotFoundError = new ErrorInfoAdapter(errInfo)
                        {
                            FavIcon = firstError.FavIcon
                            , DefaultOrder = firstError.DefaultOrder
                        };

                        fileNotFoundErrorsBag.Add(fileNotFoundError);
                        return;
                    }

                    // CreateBlameProcess returns an unstarted process. The handlers must be
                    // attached before Start and before the Begin...ReadLine calls. Both streams
                    // are read asynchronously, so neither pipe can fill up and block the child.
                    // The parameterless WaitForExit also waits for the asynchronous output to be
                    // drained, so blameReport is complete once it returns.
                    using (var process = CreateBlameProcess(blameFormat, normalizePath))
                    {
                        process.OutputDataReceived += (sender, e) =>
                        {
                            // Whitespace-only lines are dropped. The index used below therefore
                            // assumes each source line produces exactly one non-blank blame line.
                            if (!string.IsNullOrWhiteSpace(e.Data))
                            {
                                blameReport.Add(e.Data);
                            }
                        };

                        process.ErrorDataReceived += (sender, e) =>
                        {
                            if (!string.IsNullOrWhiteSpace(e.Data))
                            {
                                errorMessage.AppendLine(e.Data);
                            }
                        };

                        process.Start();
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();
                        process.WaitForExit();

                        // A non-zero exit yields one external-error entry per file. The format
                        // item {0} is filled with an empty string for the entry and with " on the
                        // file \"path\"" for the exception message.
                        if (process.ExitCode != 0)
                        {
                            var firstError = pair.Value.First();
                            var nonZero = "Blame has exited with non-zero code{0}. Error message: \"" + errorMessage.ToString().Trim() + "\"";
                            var ei = new ErrorInfoAdapter(new ErrorInfo(string.Format(nonZero, string.Empty)
                                                                       , displayPath
                                                                       , string.Join("%", firstError.ErrorInfo.ProjectNames.ToArray())))
                                    {
                                        FavIcon = firstError.FavIcon
                                        , DefaultOrder = firstError.DefaultOrder
                                    };
                            blameExternalErrorsBag.Add(ei);

                            // This exception is thrown on purpose and caught by the outer
                            // ExternalException handler, which logs it and copies its ErrorCode (1
                            // here) into Logger.ErrorCode. The errors list still holds all
                            // warnings, so they count as having no blame info.
                            throw new ExternalException(string.Format(nonZero, " on the file \"" + displayPath + "\""), 1);
                        }
                    }

                    // Blame output was obtained, so the group is replaced with an empty list; from
                    // here on, a warning is either blamed or only logged.
                    errors = new LinkedList<ErrorInfoAdapter>();

                    foreach (var error in pair.Value)
                    {
                        try
                        {
                            var match = regex.Match(blameReport[error.ErrorInfo.LineNumber - 1]);
                            if (!match.Success)
                            {
                                if (Logger != null)
                                {
                                    Logger.LogError(
                                        $"Regular expression doesn't match the blame format. Original string: {blameReport[error.ErrorInfo.LineNumber - 1]}. Regular expression: {regex}.");
                                    Logger.ErrorCode = 1;
                                }
                                // Only this warning is skipped; the file's next warnings are
                                // still matched.
                                continue;
                            }

                            // Named groups missing from the pattern, or not taking part in the
                            // match, give an empty Value rather than throwing.
                            var user = match.Groups["user"].Value.Trim();
                            var dateString = match.Groups["date"].Value.Trim();
                            var revision = match.Groups["revision"].Value.Trim();
                            // The date text is tried against every format in DateFormats with the
                            // invariant culture. A failure gives a null Date; the warning is still
                            // counted as blamed.
                            var date = DateTime.TryParseExact(dateString, ParsingFormatConstants.DateFormats,
                                                              CultureInfo.InvariantCulture, DateTimeStyles.None, out var datetime) ? (DateTime?)datetime : null;

                            if (!date.HasValue && OptionsBlameNotifier.Progress)
                            {
                                Logger?.Log("Unknown date format: '" + dateString + "'");
                            }

                            var blameInfoErrorsItem = new ErrorInfoBlame(error, user, date, revision);
                            blameInfoErrorsBag.Add(blameInfoErrorsItem);
                        }
                        catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentOutOfRangeException)
                        {
                            // The warning's line lies outside the blame output. It is logged,
                            // ErrorCode is set to 1, and the warning is placed in no bag.
                            if (Logger != null)
                            {
                                Logger.LogError(
                                    $"Blame report for file \"{displayPath}\" doesn't contain line {error.ErrorInfo.LineNumber}. " +
                                    $"Perhaps PVS-Studio Analysis Report hasn't been updated since the last commit");
                                Logger.ErrorCode = 1;
                            }
                        }
                    }
                }
                catch (ExternalException e)
                {
                    // Catches the ExternalException thrown above, and also other ExternalException
                    // subtypes such as the Win32Exception raised when the blame tool cannot start.
                    // The exception's ErrorCode is copied into Logger.ErrorCode. Any other
                    // exception faults the task and surfaces through WaitAll.
                    if (Logger != null)
                    {
                        Logger.LogError(e.Message);
                        Logger.ErrorCode = e.ErrorCode;
                    }
                }
                finally
                {
                    // The finally block runs for every file, including early returns and failures,
                    // so the counter reaches the group count. Output looks like "3/10: path".
                    Interlocked.Increment(ref curr);
                    if (OptionsBlameNotifier.Progress)
                    {
                        Logger?.Log($"{curr}/{uniqueFilesWithErrors.Count}: {pair.Key}");
                    }

                    foreach (var error in errors)
                    {
                        noBlameInfoErrorsBag.Add(error);
                    }
                }
            })));

            try
            {
                // WaitAll returns only after every task has ended. If any task faulted, it throws
                // one AggregateException; that is logged, and the partly filled bags are still
                // returned.
                Task.WaitAll(tasks.ToArray());
            }
            catch (AggregateException e)
            {
                Logger?.LogError("-----------------------------------------------------------------");
                LogAggregateException(e);
                Logger?.LogError("-----------------------------------------------------------------");
            }

            // ConcurrentBag order is unspecified, so callers receive the warnings in no particular
            // order.
            return (blameInfoErrorsBag, noBlameInfoErrorsBag, fileNotFoundErrorsBag, blameExternalErrorsBag);
        }

        /// <summary>
        /// Builds the HTML renderer arguments used for every report. SrcRoot defaults to the "|?|"
        /// marker itself, so when no root is given, later Replace("|?|", SrcRoot) calls leave paths
        /// unchanged.
        /// </summary>
        private ParsedArguments GetArgumentsForPlogConverter()
        {
            var parsedArgs = new ParsedArguments
            {
                RenderInfo = new RenderInfo(),
            };

            parsedArgs.RenderInfo.SrcRoot = OptionsBlameNotifier.SrcRoot ?? "|?|";

            IDictionary<AnalyzerType, ISet<uint>> levels = new Dictionary<AnalyzerType, ISet<uint>>();

            // The level filter is parsed only when some filter is given. A parse failure throws
            // ArgumentException carrying the parser's message. With no filter, levels stays an
            // empty map.
            if (OptionsBlameNotifier.AnalyzerLevelFilter != null &&
                OptionsBlameNotifier.AnalyzerLevelFilter.Any() &&
                !Utils.TryParseLevelFilters(OptionsBlameNotifier.AnalyzerLevelFilter, levels, out var error))
            {
                throw new ArgumentException(error);
            }

            parsedArgs.RenderTypes = new HashSet<LogRenderType> { LogRenderType.Html };
            parsedArgs.ErrorCodeMappings = new HashSet<ErrorCodeMapping>();
            parsedArgs.LevelMap = levels;
            parsedArgs.DisabledErrorCodes = OptionsBlameNotifier.DisabledErrorCodes;
            parsedArgs.SettingsPath = OptionsBlameNotifier.SettingsPath;
            parsedArgs.RenderInfo.NoHelp = true;
            parsedArgs.ExcludePaths = new List<string>();

            // When settings load, their space-separated DisableDetectableErrors codes are unioned
            // after the command-line codes. For example, ["A3"] and "A1  A3" give ["A3", "A1"];
            // empty entries from double spaces are dropped.
            var settings = PlogRenderFactory.LoadSettings(OptionsBlameNotifier.SettingsPath);

            if (settings != null)
            {
                parsedArgs.DisabledErrorCodes = (parsedArgs.DisabledErrorCodes ??
                                                 new List<string>()).Union(settings.DisableDetectableErrors
                                                                                   .Split(new[] { ' ' },
                                                                                          StringSplitOptions.RemoveEmptyEntries))
                                                                    .ToList();
            }

            parsedArgs.OutputNameTemplate = string.Empty;

            return parsedArgs;
        }

        public Process CreateBlameProcess(IBlameFormatProvider blameFormat, string fileName)
        {
            var fileNameWithTerminator = (fileName.Contains('@')) ? fileName + "@" : fileName;

            var process = new Process
            {
                StartInfo =
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        FileName = blameFormat.VcsInfo.UtilName,
                        Arguments = string.Join(' ', blameFormat.CmdArgs, '\"' + fileNameWithTerminator + '\"'),
                        WorkingDirectory = Path.GetDirectoryName(fileName),
                        StandardOutputEncoding = Encoding.UTF8
                    }
            };
            return process;
        }

        /// <summary>
        /// Renders the warnings into a MemoryStream, then decodes the bytes as text with
        /// StreamReader's default UTF-8 detection. ToArray still works if the render service closed
        /// the stream.
        /// </summary>
        private static string GenerateHtmlReport(ParsedArguments parsedArgs, IEnumerable<ErrorInfoAdapter> errors, ILogger logger = null)
        {
            var output = new MemoryStream();
            var factory = new PlogRenderFactory(parsedArgs, errors, logger);
            var htmlRender = factory.GetRenderService(LogRenderType.Html);
            htmlRender.Render(output);
            using (var memoryStream = new MemoryStream(output.ToArray()))
            {
                return new StreamReader(memoryStream).ReadToEnd();
            }
        }

        /// <summary>
        /// Keeps at most threshold warnings and appends one summary warning whose Message is
        /// messagePattern formatted with the overflow count. For example, threshold 5 and 8
        /// warnings give the first 5 plus "...: 3". At or below the threshold, the input is
        /// returned unchanged.
        /// </summary>
        private static IEnumerable<ErrorInfoAdapter> TruncateWarnings(
            IEnumerable<ErrorInfoAdapter> warns,
            uint threshold,
            string messagePattern)
        {
            // Exactly one format item must appear. "{0}", "{1,-5}" and "{0:D3}" match, but a
            // lowercase format such as "{0:x}" does not. A pattern with two items is rejected.
            var match = Regex.Matches(messagePattern, @"{\d+(,-?\d+)?(:[A-Z]\d*)?}");
            if (match.Count != 1)
            {
                throw new ArgumentException("messagePattern parameter must contain format specifier.");
            }

            var warnsCount = warns.Count();

            if (warnsCount > threshold)
            {
                var metaWarn = new ErrorInfoAdapter(new ErrorInfo
                {
                    Message = string.Format(
                            messagePattern,
                            warnsCount - threshold)
                });

                // The summary warning has only Message set. warns is enumerated twice, once by
                // Count and once by Take.
                warns = warns.Take((int)threshold)
                                 .Concat(Enumerable.Repeat(metaWarn, 1));
            }

            return warns;
        }


        /// <summary>
        /// With no warnings, it appends nothing and leaves isChanged as it was. Otherwise it
        /// renders the warnings with LevelMap, DisabledErrorCodes and SettingsPath cleared, and the
        /// finally block restores them even if rendering throws. The change is visible to anything
        /// reading parsedArgs, but this is called only after the per-user tasks have ended.
        /// </summary>
        private static void AppendWarnsToFullReport(
             ParsedArguments parsedArgs,
             IEnumerable<ErrorInfoAdapter> warns,
             StringBuilder fullReport,
             Func<string, string> htmlHeadReplacer,
             ref bool isChanged,
             ILogger logger = null)
        {
            if (!warns.Any())
            {
                return;
            }

            isChanged = true;

            var levelMap = parsedArgs.LevelMap;
            var disabledErrorCodes = parsedArgs.DisabledErrorCodes;
            var settingsPath = parsedArgs.SettingsPath;
            var report = string.Empty;

            try
            {
                parsedArgs.LevelMap = null;
                parsedArgs.DisabledErrorCodes = null;
                parsedArgs.SettingsPath = null;
                report = GenerateHtmlReport(parsedArgs, warns, logger);
            }
            finally
            {
                parsedArgs.LevelMap = levelMap;
                parsedArgs.DisabledErrorCodes = disabledErrorCodes;
                parsedArgs.SettingsPath = settingsPath;
            }

            // htmlHeadReplacer rewrites the rendered page, for example renaming its "MESSAGES"
            // caption, before the page is added to the combined body.
            fullReport.AppendLine($"{htmlHeadReplacer(report)}{Environment.NewLine}");
        }

        /// <summary>
        /// The file is read only if it exists at the configured path; otherwise it contributes
        /// null. If VCS-based recipients are also off, the merge throws and SendReports logs the
        /// message.
        /// </summary>
        private Dictionary<RecipientType, Dictionary<string, string>> GetRecipientsList()
        {
            Dictionary<RecipientType, Dictionary<string, string>> recipientsFromFile = null;
            Dictionary<RecipientType, Dictionary<string, string>> recipientsFromVCS = null;

            if (File.Exists(OptionsBlameNotifier.RecipientsListPath))
            {
                recipientsFromFile = ReadRecipientsList(OptionsBlameNotifier.RecipientsListPath);
            }

            if (OptionsBlameNotifier.VCSBasedRecipientsList)
            {
                recipientsFromVCS = GetRecipientsFromVCS();
            }

            return MergeRecepientsLists(recipientsFromFile, recipientsFromVCS);
        }

        /// <summary>
        /// Main entry point. The order is: renderer arguments, recipients, warnings, blame,
        /// grouping, per-user mails, then the VIP mail. Every exception is caught at the end of the
        /// method and recorded in Logger.ErrorCode.
        /// </summary>
        public void SendReports()
        {
            try
            {
                var parsedArgs = GetArgumentsForPlogConverter();

                var recipients = GetRecipientsList();

                var errors = Utils.GetErrors(OptionsBlameNotifier.PlogPath, out var firstErrorWith81aCode);
                // Warnings of AnalyzerType.Unknown are kept apart here. They later head the
                // combined report, together with the truncated not-found and external-blame
                // entries.
                var fileNotFoundErrors = Utils.FilterErrors(
                                   errors.Where(error =>
                                        error.ErrorInfo.AnalyzerType == AnalyzerType.Unknown), parsedArgs, parsedArgs.DisabledErrorCodes)
                                .ToList();

                // This query is deferred. It runs again each time errors is enumerated, both for
                // the progress count and inside ParseBlameInfoFromWarns, and each run rewrites
                // FileName on the same warning objects.
                errors =
                    Utils.FilterErrors(errors
                      .Where(error => error.ErrorInfo.AnalyzerType != AnalyzerType.Unknown
                                    && !error.ErrorInfo.FalseAlarmMark
                                    && !string.IsNullOrWhiteSpace(error.ErrorInfo.FileName)), parsedArgs, parsedArgs.DisabledErrorCodes)
                    .Select(error =>
                    {
                        // The "|?|" marker is replaced with SrcRoot. If NormalizePath returns
                        // null, the replaced path is used as is.
                        var correctError = error.ErrorInfo.FileName.Replace("|?|", parsedArgs.RenderInfo.SrcRoot);
                        error.ErrorInfo.FileName = PathUtils.NormalizePath(correctError) ?? correctError;
                        return error;
                    });

                // The subject's solution name comes from the marked file when that path exists,
                // otherwise from the report file. For example, "C:\x\App.sln" gives "App", and the
                // fallback "run.plog" gives "run".
                firstErrorWith81aCode = firstErrorWith81aCode.Replace("|?|", parsedArgs.RenderInfo.SrcRoot);
                var solutionName = !string.IsNullOrWhiteSpace(firstErrorWith81aCode) && File.Exists(firstErrorWith81aCode)
                                    ? Path.GetFileNameWithoutExtension(firstErrorWith81aCode)
                                    : Path.GetFileNameWithoutExtension(OptionsBlameNotifier.PlogPath);
                var messageSubject = string.IsNullOrWhiteSpace(OptionsBlameNotifier.MessageSubject)
                    ? $"Full PVS-Studio Analysis Results for Solution: {solutionName}"
                    : OptionsBlameNotifier.MessageSubject;

                var vips = recipients[RecipientType.Vip];

                var users = recipients[RecipientType.User];

                // With no recipients of either type, the method returns before any blame process
                // is started.
                if (!users.Any() && !vips.Any())
                {
                    if (OptionsBlameNotifier.Progress)
                    {
                        Logger?.Log("BlameNotifier hasn't started: recipents list doesn't specify any users who need send report");
                    }

                    return;
                }

                if (OptionsBlameNotifier.Progress)
                {
                    Logger?.Log($"Found {errors.Count()} messages in PVS-Studio plog report");
                    Logger?.Log("-----------------------------------------------------------------");
                    Logger?.Log("Starting blame processes to discover users corresponding to analyzer messages...");
                }

                var (blameInfoErrors, noBlameInfoErrors, fileNotFoundErrs, blameExternals) = ParseBlameInfoFromWarns(errors);
                var blameInfoErrorsList = blameInfoErrors.ToList();
                var noBlameInfoErrorsList = new LinkedList<ErrorInfoAdapter>(noBlameInfoErrors);
                var fileNotFoundErrorsList = fileNotFoundErrs.ToList();
                var blameExternalErrorsList = blameExternals.ToList();
                // LastDays > 0 turns on the age filter. lastDate is local now minus that many
                // days; LastDays 7 keeps warnings blamed within the last 7×24 hours.
                var isLastDaysMode = OptionsBlameNotifier.LastDays > 0;
                var noDateInfoErrorsList = new LinkedList<ErrorInfoAdapter>();
                var usersError = new Dictionary<string, LinkedList<ErrorInfoAdapter>>(InitialCapacity, StringComparer.CurrentCultureIgnoreCase);
                // Dates are ordered by a reversed comparer, so the newest date comes first. Each
                // date maps "user|revision" keys, sorted with the default string comparer, to
                // their warnings.
                var datesInfoErrorsList = new SortedDictionary<DateTime, SortedDictionary<string, LinkedList<ErrorInfoAdapter>>>(
                                                                            Comparer<DateTime>.Create((x, y) => y.CompareTo(x)));
                var lastDate = DateTime.Now.AddDays(-OptionsBlameNotifier.LastDays);

                // `|` binds tighter than `&&`, so this reads: the VCS is Perforce and (sorting by
                // date or last-days mode is on).
                if (OptionsBlameNotifier.Vcs == VcsType.Perforce && OptionsBlameNotifier.SortByDate | isLastDaysMode)
                {
                    Logger?.Log($"{Environment.NewLine}No access to blame date in 'Perforce'");
                }

                // When the date options apply (any VCS but Perforce), a warning with no date goes
                // only to the no-date list. A warning older than lastDate is dropped entirely.
                // With SortByDate, the rest are also bucketed by date. Every warning that gets
                // past these checks, including all warnings under Perforce, is added to its user's
                // list.
                foreach (var blameInfoError in blameInfoErrorsList)
                {
                    if ((OptionsBlameNotifier.Vcs != VcsType.Perforce) && (OptionsBlameNotifier.SortByDate | isLastDaysMode))
                    {
                        if (!blameInfoError.Date.HasValue)
                        {
                            noDateInfoErrorsList.AddLast(blameInfoError.Error);
                            continue;
                        }

                        if (isLastDaysMode && blameInfoError.Date < lastDate)
                        {
                            continue;
                        }

                        if (OptionsBlameNotifier.SortByDate)
                        {
                            var blameDate = blameInfoError.Date.Value;

                            if (!datesInfoErrorsList.ContainsKey(blameDate))
                            {
                                datesInfoErrorsList.Add(blameDate, new SortedDictionary<string, LinkedList<ErrorInfoAdapter>>());
                            }

                            // For example, user "ann" and revision "42" give the key "ann|42",
                            // which is split back on '|' when the sections are rendered.
                            var revUser = blameInfoError.User + '|' + blameInfoError.Revision;
                            if (!datesInfoErrorsList[blameDate].ContainsKey(revUser))
                            {
                                datesInfoErrorsList[blameDate].Add(revUser, new LinkedList<ErrorInfoAdapter>());
                            }

                            datesInfoErrorsList[blameDate][revUser].AddLast(blameInfoError.Error);
                        }
                    }

                    // usersError ignores case, so "Ann" and "ann" from blame share one list,
                    // stored under whichever spelling is seen first.
                    if (!usersError.ContainsKey(blameInfoError.User))
                    {
                        usersError.Add(blameInfoError.User, new LinkedList<ErrorInfoAdapter>());
                    }

                    usersError[blameInfoError.User].AddLast(blameInfoError.Error);
                }

                if (OptionsBlameNotifier.Progress)
                {
                    Logger?.Log($"{Environment.NewLine}Found {usersError.Count} users");
                }

                // fileNotFoundErrors gains at most five not-found entries plus a summary, then at
                // most five external-blame entries plus a summary. For example, 8 missing files
                // give 5 entries and "There are other files that were not found: 3".
                fileNotFoundErrors.AddRange(TruncateWarnings(
                                                            fileNotFoundErrorsList,
                                                            MaxMetaWarnsCount,
                                                            "There are other files that were not found: {0}"));
                fileNotFoundErrors.AddRange(TruncateWarnings(
                                                            blameExternalErrorsList,
                                                            MaxMetaWarnsCount,
                                                            "There are other external blame errors: {0}"));

                // Only logs the blamed users who have no entry in the recipients list; it changes
                // neither collection.
                FindDifferenceBlameUsersAndRecipientUsers(usersError, users);
                // After this, users keeps only recipients who have at least one blamed warning.
                // Each user keeps the address from the recipients list, because Intersect yields
                // elements from the first sequence, and is found ignoring case, as usersError is.
                users = users.Intersect(usersError.ToDictionary(pair => pair.Key, pair => string.Empty),
                                        new RecipientsDictionaryKeyEqualityComparator())
                             .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.CurrentCultureIgnoreCase);

                // Holds rendered HTML per blamed user for the VIP report. It is filled only when
                // VIPs exist, and each user key is added once.
                var userReports = new ConcurrentDictionary<string, string>(MaxTasks, InitialCapacity);

                int count;
                // One client is used for every message and is disposed when the block ends.
                // SmtpPort is cast to int.
                using (var smtpClient = new SmtpClient
                {
                    Port = (int)OptionsBlameNotifier.SmtpPort,
                    Host = OptionsBlameNotifier.SmtpServer,
                    Credentials = new NetworkCredential(OptionsBlameNotifier.SmtpLogin,
                                                        OptionsBlameNotifier.SmtpPassword),
                    EnableSsl = OptionsBlameNotifier.EnableSSL
                })
                {
                    if (usersError.Any())
                    {
                        if (OptionsBlameNotifier.Progress && users.Any())
                        {
                            Logger?.Log("-----------------------------------------------------------------");
                            Logger?.Log($"Generating partial messages and sending them to users...{Environment.NewLine}");
                        }

                        var factoryTasks = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(MaxTasks));

                        count = usersError.Count;
                        var tasks = new List<Task>(count);
                        // One task per blamed user. A report is rendered even for users who will
                        // not be mailed, because VIPs receive those sections. A render containing
                        // "No Messages Generated" is neither mailed nor stored.
                        tasks.AddRange(usersError.Select(
                                            user => factoryTasks.StartNew(() =>
                                            {
                                                var result = GenerateHtmlReport(parsedArgs, user.Value, Logger);
                                                if (!result.Contains("No Messages Generated"))
                                                {
                                                    if (vips.Any())
                                                    {
                                                        userReports.GetOrAdd(user.Key, result);
                                                    }

                                                    // users now holds only listed recipients who have
                                                    // warnings, so blamed users missing from the list
                                                    // get no mail.
                                                    if (users.ContainsKey(user.Key))
                                                    {
                                                        StringBuilder userReport = new StringBuilder($"<html>{Environment.NewLine}");

                                                        if (isLastDaysMode)
                                                        {
                                                            // The heading is pluralized by count: LastDays 1
                                                            // gives "last 1 day", and 3 gives "last 3 days".
                                                            var s = (OptionsBlameNotifier.LastDays == 1) ? "" : "s";
                                                            userReport.AppendLine($"<h2>Analyzer warnings for the last {OptionsBlameNotifier.LastDays} day{s}</h2>{Environment.NewLine}");
                                                        }

                                                        userReport.AppendLine($"{result}{Environment.NewLine}");
                                                        userReport.AppendLine($"{Environment.NewLine}</html>");
                                                        try
                                                        {
                                                            var message = new MailMessage()
                                                            {
                                                                From = new MailAddress(OptionsBlameNotifier.SmtpSender)
                                                                ,
                                                                IsBodyHtml = true
                                                                ,
                                                                Subject = messageSubject
                                                                ,
                                                                Body = userReport.ToString()
                                                            };
                                                            // The address comes from the recipients list, and
                                                            // the lookup ignores case as usersError does.
                                                            var logMessage = $"PVS-Studio Analysis Report for solution \"{solutionName}\" sent to user: \"{user.Key} <{users[user.Key]}>\"";
                                                            message.To.Add(users[user.Key]);
                                                            AddAttachementFiles(ref message);
                                                            // SmtpClient is not thread-safe, so sends from
                                                            // parallel tasks are serialized on it. Rendering
                                                            // still runs in parallel. Disposing the message
                                                            // after the send closes its attachment files.
                                                            using (message)
                                                            lock (smtpClient)
                                                            {
                                                                smtpClient.Send(message);
                                                            }

                                                            if (OptionsBlameNotifier.Progress)
                                                            {
                                                                Logger?.Log(logMessage);
                                                            }
                                                        }
                                                        catch (Exception ex) when (ex is ArgumentException ||
                                                                                   ex is FormatException ||
                                                                                   ex is SmtpException ||
                                                                                   ex is IOException)
                                                        {
                                                            // An invalid sender or recipient address, an SMTP
                                                            // failure or an IO failure is logged for this user
                                                            // only; the other users' sends continue.
                                                            if (Logger != null)
                                                            {
                                                                Logger.LogError(ex.Message);
                                                                Logger.ErrorCode = 1;
                                                            }
                                                        }
                                                    }
                                                }
                                            })));

                        try
                        {
                            // Waits for every per-user task. A task that threw outside its own
                            // catch is logged here through the AggregateException, and the VIP
                            // report still runs.
                            Task.WaitAll(tasks.ToArray());
                        }
                        catch (AggregateException e)
                        {
                            Logger?.LogError("-----------------------------------------------------------------");
                            LogAggregateException(e);
                            Logger?.LogError("-----------------------------------------------------------------");
                        }
                    }

                    // The combined report is built in this order: Unknown-type, not-found and
                    // external-blame warnings, then no-blame warnings, then no-date warnings, then
                    // either per-user or per-date sections.
                    if (vips.Any())
                    {
                        if (OptionsBlameNotifier.Progress)
                        {
                            Logger?.Log("-----------------------------------------------------------------");
                            Logger?.Log($"Generating full report message and sending it...{Environment.NewLine}");
                        }

                        var fullReportStringBuilder = new StringBuilder($"<html>{Environment.NewLine}");
                        var isChanged = false;

                        if (isLastDaysMode)
                        {
                            var s = (OptionsBlameNotifier.LastDays == 1) ? "" : "s";
                            fullReportStringBuilder.AppendLine($"<h2>Analyzer warnings for the last {OptionsBlameNotifier.LastDays} day{s}</h2>{Environment.NewLine}");
                        }

                        // Each section's replacer renames the "MESSAGES" caption and adds spacing
                        // before the closing tags. Only the exact text "</body></html>" is
                        // extended.
                        AppendWarnsToFullReport(parsedArgs,
                                                fileNotFoundErrors,
                                                fullReportStringBuilder,
                                                html => html.Replace("MESSAGES", string.Empty)
                                                                .Replace("</body></html>", "<br><br></body></html>"),
                                                ref isChanged,
                                                Logger);
                        AppendWarnsToFullReport(parsedArgs,
                                                noBlameInfoErrorsList,
                                                fullReportStringBuilder,
                                                html => html.Replace("MESSAGES", "MESSAGES WITH NO BLAME INFORMATION")
                                                                .Replace("</body></html>", "<br><br></body></html>"),
                                                ref isChanged,
                                                Logger);
                        AppendWarnsToFullReport(parsedArgs,
                                                noDateInfoErrorsList,
                                                fullReportStringBuilder,
                                                html => html.Replace("MESSAGES", "MESSAGES WITH NO DATE")
                                                                .Replace("</body></html>", "<br><br></body></html>"),
                                                ref isChanged,
                                                Logger);

                        // Per-user sections are used unless date sorting applies, which needs a
                        // VCS other than Perforce. Users are ordered by SortedList's default
                        // string comparer, and their names are upper-cased in the captions.
                        if (!OptionsBlameNotifier.SortByDate || OptionsBlameNotifier.Vcs == VcsType.Perforce)
                        {
                            // The keys come from usersError, which is unique ignoring case, so the
                            // SortedList's case-sensitive comparer meets no duplicates.
                            var sortedUserReport =
                                new SortedList<string, string>(
                                    userReports.ToDictionary(report => report.Key, report => report.Value));
                            if (sortedUserReport.Any())
                            {
                                isChanged = true;
                                foreach (var report in sortedUserReport.Select(report => report.Value.Replace("MESSAGES", $"MESSAGES FOR <font color=\"blue\" face=\"Arial\">{report.Key.ToUpper()}</font>")
                                                  .Replace("</body></html>", "<br><br></body></html>")))
                                {
                                    fullReportStringBuilder.AppendLine($"{report}{Environment.NewLine}");
                                }
                            }
                        }
                        else
                        {
                            // A standalone page whose only content is a "MESSAGES" caption, reused
                            // as each date's heading. Doubled braces in these $@ strings produce
                            // literal CSS braces.
                            var dateHeadingTemplate = new StringBuilder()
                                .AppendLine($@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">")
                                .AppendLine($@"<html xmlns=""http://www.w3.org/1999/xhtml"" lang=""en"">")
                                .AppendLine($@"<head>")
                                .AppendLine($@"<title>Messages</title>")
                                .AppendLine($@"<meta http-equiv=""content-type"" content=""text/html; charset=windows-1251""/>")
                                .AppendLine($@"<style type=""text/css"">")
                                .AppendLine($@"legend")
                                .AppendLine($@"{{")
                                .AppendLine($@"  color: blue;")
                                .AppendLine($@"  font: 1.2em bold Comic Sans MS Verdana;")
                                .AppendLine($@"  text-align: center;")
                                .AppendLine($@"}}")
                                .AppendLine($@"caption")
                                .AppendLine($@"{{")
                                .AppendLine($@"    text-align:left;")
                                .AppendLine($@"}}")
                                .AppendLine($@"</style>")
                                .AppendLine($@"</head>")
                                .AppendLine($@"<body>")
                                .AppendLine($@"<table style=""width: 100%; font: 12pt normal Century Gothic;"" >")
                                .AppendLine($@"<caption align=""left"" style=""font-weight: bold;background: #fff;color: #000;border: none !important;"">MESSAGES</caption>")
                                .AppendLine($@"</table></body></html>").ToString();

                            // Dates run newest first. Each date gets its heading, then one
                            // rendered section per user|revision, then a horizontal rule.
                            foreach (var pair in datesInfoErrorsList)
                            {
                                // ToShortDateString formats the date with the current culture.
                                fullReportStringBuilder.AppendLine($"{dateHeadingTemplate.Replace("MESSAGES", $"<font size=\"4\" color=\"black\" face=\"Arial\">{pair.Key.ToShortDateString()}</font>")}{Environment.NewLine}");

                                foreach (var userPair in pair.Value)
                                {
                                    // These renders run one after another on this thread, unlike
                                    // the per-user renders above.
                                    var result = GenerateHtmlReport(parsedArgs, userPair.Value, Logger);
                                    if (!result.Contains("No Messages Generated"))
                                    {
                                        isChanged = true;
                                        // For example, "ann|42" becomes "ANN|42" and splits into
                                        // ["ANN", "42"], giving the caption "ANN, REV: 42".
                                        var userRev = userPair.Key.ToUpper().Split('|');
                                        var userReport = result.Replace("MESSAGES",
                                                                $"<font color=\"blue\" face=\"Arial\">{userRev[0].ToUpper()}</font>, REV: {userRev[1].ToUpper()}")
                                                    .Replace("</body></html>", "<br></body></html>");
                                        fullReportStringBuilder.AppendLine($"{userReport}{Environment.NewLine}");
                                    }
                                }

                                fullReportStringBuilder.Append($"{Environment.NewLine}<hr><br>");
                            }
                        }

                        // Date headings alone do not set isChanged. So when every date section
                        // rendered empty, the placeholder follows the headings.
                        if (!isChanged)
                        {
                            fullReportStringBuilder.AppendLine($"<body><h3>No Messages Generated</h3></body>");
                        }

                        fullReportStringBuilder.AppendLine($"{Environment.NewLine}</html>");
                        var message = new MailMessage()
                        {
                            From = new MailAddress(OptionsBlameNotifier.SmtpSender)
                            ,
                            IsBodyHtml = true
                            ,
                            Subject = messageSubject
                            ,
                            Body = fullReportStringBuilder.ToString()
                        };
                        var logMessageReportMessage = new StringBuilder();

                        // Every VIP address goes on the To list of one message. The log lines are
                        // written only after the send succeeds.
                        foreach (var user in vips)
                        {
                            logMessageReportMessage.AppendLine($"PVS-Studio Full Analysis Report for solution \"{solutionName}\" sent to user: \"{user.Key} <{user.Value}>");
                            message.To.Add(user.Value);
                        }

                        AddAttachementFiles(ref message);
                        // One message goes to all VIPs. This send is outside the lock because the
                        // per-user tasks have all finished by now. Disposing the message closes its
                        // attachment files.
                        using (message)
                        {
                            // A failed send throws SmtpException out to the handler below, which
                            // logs its message; per-user mails already sent stay sent.
                            smtpClient.Send(message);
                        }

                        if (OptionsBlameNotifier.Progress)
                        {
                            Logger?.Log(logMessageReportMessage.ToString());
                        }
                    }
                }
            }
            catch (AggregateException e)
            {
                // Catches an AggregateException that escapes the steps above, logging every inner
                // exception between separator lines.
                Logger?.LogError("-----------------------------------------------------------------");
                LogAggregateException(e);
                Logger?.LogError("-----------------------------------------------------------------");
            }
            catch (Exception ex)
            {
                // Every other exception sets ErrorCode to 1 when a Logger exists. The listed types
                // are logged by message only; anything else is logged with ToString, which
                // includes the stack trace.
                if (Logger != null)
                {
                    Logger.ErrorCode = 1;
                    if (ex is SettingsLoadException ||
                        ex is IndexOutOfRangeException ||
                        ex is FormatException ||
                        ex is ArgumentException ||
                        ex is InvalidOperationException ||
                        ex is SmtpException)
                    {
                        Logger.LogError(ex.Message);
                    }
                    else
                    {
                        Logger.LogError(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Compares names with OrdinalIgnoreCase and logs a warning for each blamed user who is
        /// absent from the recipients; neither collection is changed.
        /// </summary>
        private void FindDifferenceBlameUsersAndRecipientUsers(Dictionary<string, LinkedList<ErrorInfoAdapter>> usersError, Dictionary<string, string> users)
        {
            var unlistedUserNames = usersError.Keys.Except(users.Keys, StringComparer.OrdinalIgnoreCase).ToList();
            if (unlistedUserNames.Count > 0)
            {
                foreach (var userName in unlistedUserNames)
                {
                    Logger.Log($"Warning. User: {userName} is not in the recipient list.");
                }
            }
        }
    }
}
