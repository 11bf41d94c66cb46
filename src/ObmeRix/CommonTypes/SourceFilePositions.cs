/*
 * Keeps an ordered list of source positions and serializes it to XML in a compact form, passing
 * every list operation straight to the wrapped list. WriteXml groups consecutive positions that
 * share a path into one Position element: its lines attribute holds comma-separated line numbers
 * and its text is the path. ReadXml walks those elements back until the closing Positions tag and
 * expands each one into a position per line. Equality and hashing both depend on the order of the
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix.CommonTypes {
	[Serializable]
	[XmlInclude(typeof(SourceFilePosition))]
	[XmlInclude(typeof(List<SourceFilePosition>))]
	public sealed class SourceFilePositions : IList<SourceFilePosition>, IXmlSerializable {
		private const Char LINE_SEPARATOR = ',';
		private const String POSITION_ATTRIBUTE_NAME = "lines";
		public const String POSITION_NODE_NAME = "Position";
		private const String POSITIONS_NODE_NAME = "Positions";

		private IList<SourceFilePosition> _positions = new List<SourceFilePosition>();

		public SourceFilePositions() {}

		public SourceFilePositions(IList<SourceFilePosition> positions) {
			// The list is stored by reference, not copied, so changes made through either side
			// show in both.
			_positions = positions;
		}

		#region IList<SourceFilePosition> Members

		public SourceFilePosition this[int index] {
			get { return _positions[index]; }
			set { _positions[index] = value; }
		}

		public int Count {
			get { return _positions.Count; }
		}

		public Boolean IsReadOnly {
			get { return _positions.IsReadOnly; }
		}

		public void Add(SourceFilePosition item) {
			_positions.Add(item);
		}

		public void Clear() {
			_positions.Clear();
		}

		public Boolean Contains(SourceFilePosition item) {
			return _positions.Contains(item);
		}

		public void CopyTo(SourceFilePosition[] array, int arrayIndex) {
			_positions.CopyTo(array, arrayIndex);
		}

		public IEnumerator<SourceFilePosition> GetEnumerator() {
			return _positions.GetEnumerator();
		}

		public Int32 IndexOf(SourceFilePosition item) {
			return _positions.IndexOf(item);
		}

		public void Insert(Int32 index, SourceFilePosition item) {
			_positions.Insert(index, item);
		}

		public Boolean Remove(SourceFilePosition item) {
			return _positions.Remove(item);
		}

		public void RemoveAt(Int32 index) {
			_positions.RemoveAt(index);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return _positions.GetEnumerator();
		}

		#endregion

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema() {
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader) {
			String[] lines = null;
			String currentName = String.Empty;
			String sourceFilePosition = String.Empty;

			// Turns the pending lines attribute and path text into positions, then resets both so
			// the next Position element starts clean. Lines "3,7" with text "a.c" add (a.c, 3) and
			// (a.c, 7). A missing attribute throws, and because Select is lazy, a non-numeric
			// entry throws only after the earlier lines of that element are added.
			void AddCurrentPositions()
			{
				if (!(lines?.Any() ?? false)) {
					throw new XmlException(String.Format("Missing attribute '{0}'.", POSITION_ATTRIBUTE_NAME));
				}

				foreach (Int32 line in lines.Select(l => {
					Int32 parsedLine;
					if (!Int32.TryParse(l, out parsedLine)) {
						throw new XmlException(String.Format("Invalid format of the '{0}' attribute value for the '{1}' element : {2}.",
						    POSITION_ATTRIBUTE_NAME,
						    POSITION_NODE_NAME,
						    String.Join(LINE_SEPARATOR.ToString(), lines)));
					}
					return parsedLine;
				})) {
						_positions.Add(new SourceFilePosition(sourceFilePosition, line));
				}
				sourceFilePosition = String.Empty;
				lines = null;
			}

			// An empty outer element holds no positions, so nothing is read.
			if (reader.IsEmptyElement) {
				return;
			}

			while (reader.Read()) {
				// A self-closing Position element has no text, so its lines get an empty path;
				// other empty elements only reset the current name.
				if (reader.IsEmptyElement) {
					if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(POSITION_NODE_NAME)) {
						lines = reader.GetAttribute(POSITION_ATTRIBUTE_NAME)?.Split(LINE_SEPARATOR);
						AddCurrentPositions();
					}
					currentName = String.Empty;
					continue;
				}

				// The end of the outer Positions element stops the loop, and the end of a Position
				// element commits its lines and path.
				if (reader.NodeType == XmlNodeType.EndElement) {
					if (reader.Name.Equals(POSITIONS_NODE_NAME)) {
						break;
					}

					if (currentName.Equals(POSITION_NODE_NAME)) {
						AddCurrentPositions();
					}
					currentName = String.Empty;
				}
				else {
					if (reader.NodeType == XmlNodeType.Element) {
						// Start tags met while another element is open are ignored, so currentName
						// keeps the open element's name.
						if (!string.IsNullOrEmpty(currentName)) {
							continue;
						}
						currentName = reader.Name;
						if (currentName.Equals(POSITION_NODE_NAME)) {
							lines = reader.GetAttribute(POSITION_ATTRIBUTE_NAME)?.Split(LINE_SEPARATOR);
							continue;
						}
					}

					// Text read while a Position element is open becomes that element's path.
					if (reader.NodeType == XmlNodeType.Text && currentName.Equals(POSITION_NODE_NAME)) {
						sourceFilePosition = reader.Value;
					}
				}
			}
		}

		/// <summary>
		/// Only consecutive runs are merged, so (a,1),(a,2),(b,3),(a,4) gives a:[1,2], b:[3], a:[4]
		/// and keeps the order on read-back. Paths compare under the OS-dependent rule, and an
		/// empty list gives no groups.
		/// </summary>
		public static IEnumerable<KeyValuePair<String, List<Int32>>> GetCompactPositions(IList<SourceFilePosition> positions)
		{
			var compactPositions = new List<KeyValuePair<String, List<Int32>>>();

			foreach (var position in positions) {
				if (!compactPositions.Any() ||
					!String.Equals(compactPositions[compactPositions.Count - 1].Key, position.FilePath, EnvironmentUtils.OSDependentPathComparisonOption))
				{
					compactPositions.Add(new KeyValuePair<String, List<Int32>>(
						position.FilePath,
						new List<Int32>() { position.LineNumber }));
				}
				else
				{
					compactPositions[compactPositions.Count - 1].Value.Add(position.LineNumber);
				}
			}

			return compactPositions;
		}

		void IXmlSerializable.WriteXml(XmlWriter writer) {
			foreach (var compactPosition in GetCompactPositions(_positions))
			{
				writer.WriteStartElement(POSITION_NODE_NAME);
				writer.WriteAttributeString(POSITION_ATTRIBUTE_NAME, String.Join(LINE_SEPARATOR.ToString(), compactPosition.Value));
				// The path goes in as element text after the attribute, which is where ReadXml
				// collects it from Text nodes.
				writer.WriteValue(compactPosition.Key);
				writer.WriteEndElement();
			}
		}

		#endregion

		public override Boolean Equals(Object obj) {
			if (ReferenceEquals(obj, null)) {
				return false;
			}

			if (ReferenceEquals(this, obj)) {
				return true;
			}

			var sourceFilePositions = obj as SourceFilePositions;

			if (!ReferenceEquals(sourceFilePositions, null)) {
				// Lists are equal only when the counts match and the positions agree at each
				// index, so order matters.
				if (Count != sourceFilePositions.Count) {
					return false;
				}

				for (Int32 i = 0; i < Count; i++) {
					if (!this[i].Equals(sourceFilePositions[i])) {
						return false;
					}
				}

				return true;
			}

			return false;
		}

		public override String ToString() {
			// Each position prints through its own ToString, for example "a.cpp(10)|b.cpp(3)".
			return String.Join("|", _positions);
		}

		public override Int32 GetHashCode() {
			// Folds from 1 as hash * 31 + element hash, so element hashes h1, h2 give (31 + h1) *
			// 31 + h2. Reordering changes the result, as it does for Equals, and an empty list
			// hashes to 1.
			return _positions.Aggregate(1, (oldVal, newVal) => {
				return oldVal * 31 + newVal.GetHashCode();
			});
		}
	}
}
