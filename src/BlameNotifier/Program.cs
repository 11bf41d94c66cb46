/*
 * Runs the blame notifier from the command line. It parses and checks the arguments, checks the
 * license loaded from the application settings, and then hands the options and the shared static
 * logger to Notifier to send reports. AcceptArguments must succeed first, because it fills the
 * options object Main passes on. Every failure path logs a message and returns exit code 1.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using BelraVex.PlogConverter;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.BlameNotifier
{
    internal class Program
    {
        /// <summary>
        /// The license checks run in a fixed order: no license, then unknown type or invalid, then
        /// expired, then anything that is not a valid enterprise license. For example, a valid
        /// license of another type passes the first three checks and fails the last one.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
        private static int Main(string[] args)
        {
            try
            {
                // On failure, errorMessage holds either the usage text or the reason a path or VCS
                // check failed.
                if (!AcceptArguments(args, out var blameNotifierArgs, out var errorMessage))
                {
                    Logger?.LogError(Environment.NewLine + errorMessage + Environment.NewLine);
                    return 1;
                }
                blameNotifierArgs.ReplaceMaxTasks();
                var licenseInfo = new LicenseInfo();
                licenseInfo.Reload(_settings);
                if (licenseInfo.RegistrationState == LicenseInfo.RegistrationStates.NoLicense)
                {
                    Logger?.LogError("License was not entered. Please enter a valid PVS-Studio license or request a trial license at https://vendor.example/try-free/.");
                    return 1;
                }
                if (licenseInfo.LicenseType == LicenseInfoExtensions.LicenseTypes.Unknown || licenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Invalid)
                {
                    Logger?.LogError("Your license is invalid or incorrect. Please check that your credentials are spelled correctly.");
                    return 1;
                }
                if (licenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Timeout)
                {
                    Logger?.LogError("Your license has expired. Contact us at support@vendor.example.");
                    return 1;
                }
                if (licenseInfo.LicenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense ||
                    licenseInfo.RegistrationState != LicenseInfo.RegistrationStates.Valid)
                {
                    Logger?.LogError("The BlameNotifier tool is available for Enterprise license only. Please contact us (https://vendor.example/feedback/) to order a license.");
                    return 1;
                }
                var notifier = new Notifier(blameNotifierArgs, Logger);
                notifier.SendReports();
                // The exit code comes from the logger's ErrorCode, or 0 when there is no logger.
                return Logger?.ErrorCode ?? 0;
            }
            catch (TargetInvocationException e)
            {
                // Only an inner InvalidOperationException with a non-null message containing
                // "FIPS" gets the extra hint. Any other TargetInvocationException is rethrown with
                // its original stack.
                if (e.InnerException is InvalidOperationException { Message: { } } exception && exception.Message.Contains("FIPS"))
                {
                    Logger?.LogError($"{exception.Message} For the analyzer to work, it is recommended to disable the FIPS security policy.");
                    return 1;
                }
                throw;
            }
            catch (Exception e)
            {
                if (Logger == null)
                {
                    return 0;
                }
                // A settings-load failure shows only its message. Any other exception is logged
                // with its full ToString, including the stack trace.
                if (e is SettingsLoadException)
                {
                    Logger.LogError(e.Message);
                }
                else
                {
                    Logger.LogError(e.ToString());
                }
                return 1;
            }

        }


        /// <summary>
        /// Returns false at the first failing check. The checks run in this order: parse, plog
        /// path, recipients path, VCS support for auto recipients, and the VCS utility being
        /// available.
        /// </summary>
        public static bool AcceptArguments(string[] args, out CmdOptionsBlameNotifier blameNotifierArgs, out string errorMessage)
        {
            errorMessage = string.Empty;
            blameNotifierArgs = new CmdOptionsBlameNotifier();

            using (var parser = new CommandLine.Parser(
                       parsingSettings =>
                       {
                           // An unknown argument makes parsing fail instead of being skipped.
                           parsingSettings.IgnoreUnknownArguments = false;
                       }))
            {
                // When strict parsing fails, the callback logs a generic line, and the usage text
                // becomes the error that Main then logs.
                if (!parser.ParseArgumentsStrict(args, blameNotifierArgs,
                        () =>
                        {
                            Logger?.LogError(NewLine + "Incorrect command line arguments." + NewLine);
                        }))
                {
                    errorMessage = blameNotifierArgs.GetUsage();
                    return false;
                }
            }

            if (!blameNotifierArgs.IsValidPlogPath())
            {
                errorMessage = $@"Plog file at the supplied path ""{blameNotifierArgs.PlogPath}"" does not exist";
                return false;
            }
            if (!blameNotifierArgs.IsValidRecipientsListPath())
            {
                // A missing recipients file is tolerated only when VCS-based recipients are on and
                // the path is blank. A non-blank path to a missing file fails even then.
                if (!(blameNotifierArgs.VCSBasedRecipientsList && string.IsNullOrWhiteSpace(blameNotifierArgs.RecipientsListPath)))
                {
                    errorMessage = $@"File with recipients at the supplied path ""{blameNotifierArgs.RecipientsListPath}"" does not exist";
                    return false;
                }
            }

            // Asking for a VCS-derived recipients list is refused for a VCS that cannot supply
            // one.
            if (blameNotifierArgs.VCSBasedRecipientsList && !blameNotifierArgs.IsAutoRecipientsListSupported())
            {
                errorMessage = $@"The automatic obtaining of a recipients list is not supported for current VCS: {blameNotifierArgs.Vcs}";
                return false;
            }

            if (!blameNotifierArgs.IsBlameConsist())
            {
                errorMessage = $@"{blameNotifierArgs.Vcs} doesn't exist in system variable %PATH%";
                return false;
            }
            return true;
        }
        public static readonly TextWriter DefaultWriter = Console.Out;
        /// <summary>
        /// Created when the type loads, so the parser callback can log before Main does anything
        /// else. Only this class can replace it.
        /// </summary>
        public static ILogger Logger { get; private set; } = new DefaultLogger();

        static readonly string DefaultOutputFolder = Environment.CurrentDirectory;
        static readonly string NewLine = Environment.NewLine;

        /// <summary>
        /// Passed to LicenseInfo.Reload in Main, which reads the license from it.
        /// </summary>
        private static readonly ApplicationSettings _settings = new ApplicationSettings();
    }
}
