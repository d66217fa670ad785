/*
 * Checks OCIL 2.0 schema validation and the UTF-8 checker. Ocil holds one small valid document: a
 * questionnaire whose test action reference points at a boolean test action, which references one
 * boolean question. Each invalid case is made from it by swapping title for name. The validator
 * reports through an out string, which is empty on success. Loading an OCILXMLDocument validates
 * first and throws on a bad document. Utf8Checker is tried both on byte arrays with a length and
 * on files.
 */
using System.IO;
using System.Text;
using Alvovio.AM.Business;
using Alvovio.AM.Business.Utils.Unicode;
using Xunit;

namespace RAM.Tests
{
    /// <summary>OCIL 2.0 schema validation (schemas beside the assembly) and the UTF-8 check.</summary>
    public class SchemaAndEncodingTests
    {
        public const string Ocil =
            "<ocil xmlns=\"http://scap.nist.gov/schema/ocil/2.0\">\n" +
            "  <generator><schema_version>2.0</schema_version><timestamp>2026-01-01T00:00:00Z</timestamp></generator>\n" +
            "  <questionnaires>\n" +
            "    <questionnaire id=\"ocil:example.test:questionnaire:1\"><title>Sample</title>\n" +
            "      <actions><test_action_ref>ocil:example.test:testaction:1</test_action_ref></actions></questionnaire>\n" +
            "  </questionnaires>\n" +
            "  <test_actions>\n" +
            "    <boolean_question_test_action id=\"ocil:example.test:testaction:1\" question_ref=\"ocil:example.test:question:1\">\n" +
            "      <when_true><result>PASS</result></when_true><when_false><result>FAIL</result></when_false>\n" +
            "    </boolean_question_test_action>\n" +
            "  </test_actions>\n" +
            "  <questions>\n" +
            "    <boolean_question id=\"ocil:example.test:question:1\"><question_text>Is it set?</question_text></boolean_question>\n" +
            "  </questions>\n" +
            "</ocil>\n";

        static MemoryStream Stream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void AValidDocumentPasses()
        {
            string error;
            // The error string is passed as the assertion message, so a failure shows why the
            // schema rejected the document.
            Assert.True(OCILSchemaValidator.ValidateXMLForOCIL2(Stream(Ocil), out error), error);
            Assert.Equal("", error);
        }

        [Fact]
        public void AWrongElementIsReportedWithLineAndPosition()
        {
            string error;
            string bad = Ocil.Replace("<title>Sample</title>", "<name>Sample</name>");

            Assert.False(OCILSchemaValidator.ValidateXMLForOCIL2(Stream(bad), out error));
            Assert.StartsWith("Schema validation error at line 4, position ", error);
            Assert.Contains("name", error);
        }

        [Fact]
        public void AnImportedDocumentIsValidatedThenReadInItsOwnNamespace()
        {
            var document = OCILXMLDocument.NewOcilXMLDocument(Stream(Ocil));
            document.Load();

            // Elements are looked up by plain local names even though the document declares the
            // OCIL namespace. GetAttributeValue gives null for a missing attribute unless its
            // third argument is true, in which case it throws.
            var questionnaire = Assert.Single(document.GetElements(document.GetElement("questionnaires"), "questionnaire"));
            Assert.Equal("ocil:example.test:questionnaire:1", document.GetAttributeValue(questionnaire, "id", true));
            Assert.Null(document.GetAttributeValue(questionnaire, "revision"));
            Assert.Throws<System.Exception>(() => document.GetAttributeValue(questionnaire, "revision", true));
            Assert.Single(document.GetDescendants(document.GetElement("test_actions"), "when_true"));

            var invalid = OCILXMLDocument.NewOcilXMLDocument(Stream(Ocil.Replace("<title>Sample</title>", "<name>Sample</name>")));
            // Load throws a plain Exception with this fixed message, so the caller gets none of
            // the validator's line and position detail.
            Assert.Equal("The XML that you have selected is invalid.", Assert.Throws<System.Exception>(() => invalid.Load()).Message);
        }

        [Fact]
        public void MissingSchemaFilesAreAnError()
        {
            string error;
            // Pointing the validator at a folder without schema files throws, instead of returning
            // false with an error.
            Assert.ThrowsAny<System.Exception>(() => OCILSchemaValidator.ValidateXMLForOCIL2(Stream(Ocil), Path.GetTempPath() + "no-schemas", out error));
        }

        [Fact]
        public void Utf8CheckAcceptsWellFormedTextAndRejectsBadSequences()
        {
            // ö and ß take two bytes each, € takes three and 𝄞 takes four, so sequences of every
            // length are accepted.
            byte[] good = Encoding.UTF8.GetBytes("Größe € 𝄞");
            Assert.True(Utf8Checker.IsUtf8(good, good.Length));
            // Each bad array breaks one rule: C0 80 is an overlong form of zero, ED A0 80 encodes
            // a surrogate, F4 90 80 80 lies above U+10FFFF, and E2 82 stops mid-sequence. ED 9F
            // BF, which is U+D7FF, is the last code point before the surrogates and passes.
            Assert.False(Utf8Checker.IsUtf8(new byte[] { 0x41, 0xC0, 0x80 }, 3), "overlong");
            Assert.False(Utf8Checker.IsUtf8(new byte[] { 0xED, 0xA0, 0x80 }, 3), "surrogate");
            Assert.False(Utf8Checker.IsUtf8(new byte[] { 0xF4, 0x90, 0x80, 0x80 }, 4), "above U+10FFFF");
            Assert.False(Utf8Checker.IsUtf8(new byte[] { 0xE2, 0x82 }, 2), "cut short");
            Assert.True(Utf8Checker.IsUtf8(new byte[] { 0xED, 0x9F, 0xBF }, 3), "U+D7FF");

            string file = Path.GetTempFileName();
            // A file of 5000 zero bytes counts as UTF-8, since zero is an ASCII byte. In
            // ISO-8859-1, é is the single byte E9, a lead byte with no continuation bytes after
            // it, so the second file fails.
            File.WriteAllBytes(file, new byte[5000]);
            Assert.True(new Utf8Checker().Check(file));
            File.WriteAllBytes(file, Encoding.GetEncoding("ISO-8859-1").GetBytes("caf\u00e9"));
            Assert.False(new Utf8Checker().Check(file));
        }
    }
}
