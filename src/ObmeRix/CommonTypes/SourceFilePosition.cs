/*
 * Holds a fixed file path and line pair whose equality and hashing compare paths under
 * EnvironmentUtils.OSDependentPathComparisonOption.
 */
using System;
using System.IO;

namespace BelraVex.ObmeRix.CommonTypes {
	public sealed class SourceFilePosition {
		public String FilePath { get; }

		public Int32 LineNumber { get; }

		public Boolean HasIncorrectMappedLineNumber { get; }

		public SourceFilePosition(String filePath, Int32 lineNumber) {
			FilePath = filePath;
			LineNumber = lineNumber;
			// A line of -1 or below marks a line that could not be mapped; 0 still counts as
			// mapped.
			HasIncorrectMappedLineNumber = lineNumber <= -1;
		}

		public override Boolean Equals(Object obj) {
			if (ReferenceEquals(obj, null)) {
				return false;
			}

			if (ReferenceEquals(this, obj)) {
				return true;
			}
			
			var sourceFilePosition = obj as SourceFilePosition;

			if (ReferenceEquals(sourceFilePosition, null)) { 
				return false; 
			}

			return LineNumber == sourceFilePosition.LineNumber && String.Equals(this.FilePath, sourceFilePosition.FilePath, EnvironmentUtils.OSDependentPathComparisonOption);
		}

		public override Int32 GetHashCode() {
			// The path hashes under the same comparison as Equals, so positions that are equal hash alike.
			return StringComparer.FromComparison(EnvironmentUtils.OSDependentPathComparisonOption).GetHashCode(FilePath) ^ LineNumber.GetHashCode();
		}

		public override String ToString()
		{
			var fileName = FilePath.Replace("|?|", String.Empty);
			return $"{(PathUtils.IsPathValid(fileName) ? Path.GetFileName(fileName) : fileName)}({LineNumber})";
		}

		public static Boolean operator ==(SourceFilePosition a, SourceFilePosition b) {
			// Two nulls compare equal and a single null compares unequal, so Equals is never
			// reached with a null.
			if (ReferenceEquals(a, b)) {
				return true;
			}

			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) {
				return false;
			}

			return a.Equals(b);
		}

		public static Boolean operator !=(SourceFilePosition a, SourceFilePosition b) {
			return !(a == b);
		}
	}
}
