/*
 * Checks library types the notifier relies on by building values directly and asserting on their
 * output. Source positions are serialized to XML, read back equal and printed as short names. A
 * comparer must match warnings only when their fields agree. The link helpers must build
 * documentation, example, licence, download and CWE addresses for a code or keyword.
 */
using System.IO;
using System.Xml.Serialization;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using Xunit;

namespace BelraVex.BlameNotifier.Tests
{
    public class ObmeRixTests
    {
        [Fact]
        public void SourcePositionsRoundTripThroughXml()
        {
            var positions = new SourceFilePositions { new SourceFilePosition("/src/a.c", 3), new SourceFilePosition("/src/a.c", 7),
                                                      new SourceFilePosition("/src/b.c", 1) };
            var serializer = new XmlSerializer(typeof(SourceFilePositions));
            var writer = new StringWriter();
            serializer.Serialize(writer, positions);

            // The text is read back through the same serializer; equality with the original list
            // shows the grouped lines are split back into separate positions.
            var read = (SourceFilePositions)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Contains("<Position lines=\"3,7\">/src/a.c</Position>", writer.ToString());
            Assert.Equal(positions, read);
            // ToString keeps only the file name, puts the line in parentheses and joins positions
            // with '|' in the order they were added.
            Assert.Equal("a.c(3)|a.c(7)|b.c(1)", positions.ToString());
            Assert.True(new SourceFilePosition("|?|/a.c", 3) == new SourceFilePosition("|?|/a.c", 3));
            // File names compare case-sensitively, so /a.c and /A.c at the same line are unequal.
            Assert.True(new SourceFilePosition("/a.c", 3) != new SourceFilePosition("/A.c", 3));
            Assert.Equal("a.c(3)", new SourceFilePosition("|?|/src/a.c", 3).ToString());
        }

        [Fact]
        public void SuppressComparerMatchesOnlyEqualWarnings()
        {
            // A local factory builds a fresh instance on every call, so equal results come from
            // the comparer and not from reference identity.
            ErrorInfo Warning(int line) => new ErrorInfo("text", "/src/a.c", "App") { LineNumber = line, ErrorCode = "V501", CodeCurrent = 42 };
            var comparer = new UniqueErrorInfoForVisualStudioPluginSuppressFilesCacheComparer();

            Assert.True(comparer.Equals(Warning(3), Warning(3)));
            Assert.Equal(comparer.GetHashCode(Warning(3)), comparer.GetHashCode(Warning(3)));
            Assert.False(comparer.Equals(Warning(3), Warning(4)));
            // Same line and code, but a different CodeNext value must also make the two warnings
            // unequal.
            var otherCode = Warning(3);
            otherCode.CodeNext = 1;
            Assert.False(comparer.Equals(Warning(3), otherCode));
        }

        [Fact]
        public void DocumentationLinksPointAtTheirPages()
        {
            const string site = "https://analyzer-vendor.com.example/en";
            Assert.Equal(site + "/docs/warnings/v501/", ErrorCodeUrlHelper.GetVivaUrlCode("V501", false));
            // With both flags true, the link moves to the ru site and ends in print.
            Assert.Equal("https://analyzer-vendor.ru.example/ru/docs/warnings/v501/print", ErrorCodeUrlHelper.GetDiagnosticsUrl("V501", true, true));
            Assert.Equal(site + "/blog/examples/v501/", ErrorCodeUrlHelper.GetVivaExamplesUrlCode("V501", false));
            Assert.Equal("https://cwe.mitre.org/data/definitions/476.html", ErrorCodeUrlHelper.GetCWEUrl(new ErrorInfo { CweId = 476 }));
            // A warning with no CWE id gives an empty string instead of a link.
            Assert.Equal(string.Empty, ErrorCodeUrlHelper.GetCWEUrl(new ErrorInfo()));
            Assert.Equal(site + "/analyzer/try-free/", ErrorCodeUrlHelper.GetVivaUrlCode("Trial", false));
            Assert.Equal(site + "/renewal/", ErrorCodeUrlHelper.GetVivaUrlCode("Renew", false));
            Assert.Equal(site + "/analyzer/download/", ErrorCodeUrlHelper.GetUrlAssociatedWithLicense("Update", false));
            // The offline page is built from the module directory; passing true selects
            // warnings_ru.html, with the code as the fragment.
            Assert.Equal($"file:///{EnvironmentUtils.GetModuleDirectory(null)}/Documentation/warnings_ru.html#V501",
                         ErrorCodeUrlHelper.GetOfflineDiagnosticsUrl("V501", true));
        }
    }
}
