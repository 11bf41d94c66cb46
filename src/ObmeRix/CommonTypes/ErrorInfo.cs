/*
 * Models one analyzer warning and builds the web and local links shown for it. ErrorInfo carries a
 * warning's text, location, level, analyzer, CWE and SAST identifiers, and three code values. A
 * dedicated comparer matches two warnings by those code values and by the key that
 * DataTableUtils.GetPrimaryKey derives. ErrorCodeUrlHelper turns an error code into a license,
 * documentation, example, CWE or offline documentation link, and a Boolean flag picks the language
 * part of the site address. The builders return an empty string instead of a link for blank or
 * unmatched input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.CommonTypes {
	/// <summary>
	/// The analyzer that issued a warning; the level filter names them GA, 64, OP, CS, MISRA,
	/// AUTOSAR and OWASP.
	/// </summary>
	public enum AnalyzerType {
		Unknown = 0,
		General = 1,
		Garsanor = 2,
		Optimization = 3,
		CustomerSpecific = 4,
		MISRA = 5,
		AUTOSAR = 6,
		OWASP = 7
	}

	/// <summary>
	/// One warning of the analyzer's report.
	/// </summary>
	public class ErrorInfo {
		public String Message { get; set; } = String.Empty;
		public String FileName { get; set; } = String.Empty;
		public Int32 LineNumber { get; set; }
		public UInt32 Level { get; set; }
		public String ErrorCode { get; set; } = String.Empty;
		public AnalyzerType AnalyzerType { get; set; }
		public Boolean FalseAlarmMark { get; set; }
		public UInt32 CweId { get; set; }
		public String SastId { get; set; } = String.Empty;
		public UInt32 CodePrev { get; set; }
		public UInt32 CodeCurrent { get; set; }
		public UInt32 CodeNext { get; set; }
		public List<String> ProjectNames { get; set; } = new List<String>();

		public ErrorInfo() {}

		/// <summary>
		/// projectNames holds the project names joined by '%', as the report stores them.
		/// </summary>
		public ErrorInfo(String message, String fileName, String projectNames) {
			Message = message;
			FileName = fileName;
			// Splitting on '%' with RemoveEmptyEntries turns "A%%B%" into ["A", "B"], and a null
			// argument becomes an empty list instead of throwing.
			ProjectNames = (projectNames ?? String.Empty).Split(new[] { '%' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}

		public String ToCWEString() {
			// Zero means no CWE is attached and yields an empty string, which GetCWEUrl then turns
			// into an empty link; 79 yields "CWE-79".
			return CweId == 0 ? String.Empty : "CWE-" + CweId;
		}
	}

	/// <summary>
	/// Decides when two warnings count as the same for the suppression cache: the three code values
	/// must match, and the primary keys must have the same length and agree element by element.
	/// </summary>
	[Serializable]
	public class UniqueErrorInfoForVisualStudioPluginSuppressFilesCacheComparer : EqualityComparer<ErrorInfo> {
		public override bool Equals(ErrorInfo left, ErrorInfo right) {
			var leftPrimaryKey = DataTableUtils.GetPrimaryKey(left);
			var rightPrimaryKey = DataTableUtils.GetPrimaryKey(right);

			var result =
					left.CodeCurrent == right.CodeCurrent &&
					left.CodeNext == right.CodeNext &&
					left.CodePrev == right.CodePrev &&
					leftPrimaryKey.Length == rightPrimaryKey.Length;

			if (result) {
				bool isEquals = true;

				for (int i = 0; i < leftPrimaryKey.Length; ++i) {
					// Because &= keeps the loop running after a mismatch, every key element is
					// compared before the result is returned.
					isEquals &= leftPrimaryKey[i].Equals(rightPrimaryKey[i]);
				}

				return isEquals;
			}

			return false;
		}

		/// <summary>
		/// XORs the hashes of the scalar and string fields. The string fields start as
		/// String.Empty, and a null one would throw here because its GetHashCode is called
		/// directly.
		/// </summary>
		public override int GetHashCode(ErrorInfo obj) {
			return
					obj.Level.GetHashCode() ^
					obj.AnalyzerType.GetHashCode() ^
					obj.CweId.GetHashCode() ^
					obj.LineNumber ^

					obj.CodeCurrent.GetHashCode() ^
					obj.CodeNext.GetHashCode() ^
					obj.CodePrev.GetHashCode() ^

					obj.ErrorCode.GetHashCode() ^
					obj.SastId.GetHashCode() ^
					obj.Message.GetHashCode() ^
					obj.FileName.GetHashCode();
		}
	}

	public static class ErrorCodeUrlHelper {

		#region Constants

		private const String pvsSiteUrlRUPostfix = "ru.example/ru";
		private const String pvsSiteUrlENPostfix = "com.example/en";
		private const String pvsSiteUrlDocumentationPostfix = "docs/warnings";
		private const String pvsStiteUrlBlogExamplePostfix = "blog/examples";
		private const String pvsSiteUrlWithoutLangPostfix = "https://analyzer-vendor.";
		private const String urlRenewalPostfix = "renewal";

		#endregion

		#region Public methods

		/// <summary>
		/// "Renew" prefers the RenewLicenseAddress resource and falls back to the renewal page.
		/// "Trial" and "Update" append fixed paths to the language-specific prefix. Any other code,
		/// null included, gives an empty string.
		/// </summary>
		public static String GetUrlAssociatedWithLicense(String errorCode, Boolean isRusLang) {
			String urlPrefix =
					pvsSiteUrlWithoutLangPostfix +
					GetLanguagePostfix(isRusLang);

			if ("Renew".Equals(errorCode)) {
				var url = ResourcesAdapter.Get("RenewLicenseAddress");

				if (!String.IsNullOrEmpty(url))
					return url;

				return GetPvsSiteRenewalUrl(isRusLang);
			}
			else if ("Trial".Equals(errorCode))
				return urlPrefix + "/analyzer/try-free/";
			else if ("Update".Equals(errorCode))
				return urlPrefix + "/analyzer/download/";
			else
				return string.Empty;
		}

		public static String GetDiagnosticsUrl(String errorCode, Boolean isRusLang, Boolean isPrint = false) {
			if (String.IsNullOrWhiteSpace(errorCode))
				return string.Empty;

			String print = isPrint ? "print" : String.Empty;
			String errorCodeLower = errorCode.ToLower();

			// Error code "AB12" is lowercased to "ab12" in the documentation path. When isPrint is
			// false the last segment is empty, so the link ends in a slash; otherwise it ends in
			// "/print".
			return string.Format(
					"{0}{1}/{2}/{3}/{4}",
					pvsSiteUrlWithoutLangPostfix,
					GetLanguagePostfix(isRusLang),
					pvsSiteUrlDocumentationPostfix,
					errorCodeLower,
					print
			);
		}

		/// <summary>
		/// License codes take priority: the code is treated as a diagnostic and sent to
		/// GetDiagnosticsUrl only when GetUrlAssociatedWithLicense returns an empty string.
		/// </summary>
		public static String GetVivaUrlCode(String errorCode, Boolean isRusLang, Boolean isPrint = false) {
			String url = GetUrlAssociatedWithLicense(errorCode, isRusLang);

			if (url != String.Empty)
				return url;

			return GetDiagnosticsUrl(errorCode, isRusLang, isPrint);
		}

		public static String GetVivaExamplesUrlCode(String errorCode, Boolean isRusLang) {
			if (String.IsNullOrWhiteSpace(errorCode))
				return string.Empty;

			// Renew skips the examples path and goes straight to the renewal page.
			if ("Renew".Equals(errorCode))
				return GetPvsSiteRenewalUrl(isRusLang);

			String errorCodeLower = errorCode.ToLower();

			return String.Format(
					"{0}{1}/{2}/{3}/",
					pvsSiteUrlWithoutLangPostfix,
					GetLanguagePostfix(isRusLang),
					pvsStiteUrlBlogExamplePostfix,
					errorCodeLower
			);
		}

		public static String GetCWEUrl(ErrorInfo errorInfo) {
			return GetCWEUrl(errorInfo.ToCWEString());
		}

		public static String GetCWEUrl(String cweFullName) {
			// For "CWE-79", the text after the prefix, "79", becomes the definition page number;
			// anything without the prefix returns an empty string.
			if (String.IsNullOrWhiteSpace(cweFullName) || !cweFullName.StartsWith("CWE-")) {
				return string.Empty;
			}

			String cweId = cweFullName.Substring("CWE-".Length);
			return String.Format("https://cwe.mitre.org/data/definitions/{0}.html", cweId);
		}

		public static String GetOfflineDiagnosticsUrl(String errorCode, Boolean isRusLang) {
			if (String.IsNullOrWhiteSpace(errorCode)) {
				return String.Empty;
			}

			// Backslashes become forward slashes so the module directory fits a file URI. The
			// Russian page gets an "_ru" suffix, and the code becomes the page anchor without
			// being lowercased.
			String modulePath = EnvironmentUtils.GetModuleDirectory(null).Replace("\\", "/");
			String suffix = isRusLang ? "_ru" : "";

			return String.Format("file:///{0}/Documentation/warnings{1}.html#{2}", 
				modulePath, suffix, errorCode);
		}
		#endregion

		#region Private Methods

		private static String GetPvsSiteRenewalUrl(Boolean isRusLang) {
			return String.Format(
					"{0}{1}/{2}/",
					pvsSiteUrlWithoutLangPostfix,
					GetLanguagePostfix(isRusLang),
					ErrorCodeUrlHelper.urlRenewalPostfix
					);
		}

		/// <summary>
		/// The flag chooses which host ending and language segment follow the shared prefix.
		/// </summary>
		private static String GetLanguagePostfix(Boolean isRusLang) {
			if (!isRusLang)
				return pvsSiteUrlENPostfix;

			return pvsSiteUrlRUPostfix;
		}

		#endregion
	}
}
