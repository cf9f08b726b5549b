/*
 * Unit tests pin down the add-in's command-line reader and its template text handling. The reader
 * tests walk a shared index through one byte buffer, call by call, the way commands are parsed.
 * The buffers mix plain words, quoted words and binary fields. A binary field is byte 31, then two
 * length bytes, then that many raw bytes. The template tests fill user fields into RTF and turn
 * plain text into RTF.
 */
using System.Linq;
using System.Text;
using System.Windows.Forms;
using OT;
using Xunit;

namespace Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Strings become ASCII bytes, and every other part must be a boxed int that is cast to one
        /// byte.
        /// </summary>
        static byte[] Bytes(params object[] parts)
        {
            return parts.SelectMany(p => p is string ? Encoding.ASCII.GetBytes((string)p) : new[] { (byte)(int)p }).ToArray();
        }

        [Fact]
        public void FieldsArePlainQuotedOrBinary()
        {
            // The binary field holds CR and a quote, so its three bytes must come back raw and not
            // end the line.
            byte[] arr = Bytes("ot_get \"two words\" ", 31, 3, 0, "a\r\"", "\r\n");
            int i = 0;
            Assert.Equal("ot_get", SOLTAZOProtocol.GetStrPar(arr, ref i));
            Assert.Equal("two words", SOLTAZOProtocol.GetStrPar(arr, ref i));
            Assert.Equal(Bytes("a\r\""), SOLTAZOProtocol.GetPar(arr, ref i));
            Assert.Null(SOLTAZOProtocol.GetPar(arr, ref i));          // the line end
            // The index stops before the CR LF rather than consuming it.
            Assert.Equal(arr.Length - 2, i);
        }

        [Fact]
        public void NextCmdSkipsTheRestOfTheLineBinaryFieldsIncluded()
        {
            // The CR LF inside the two-byte binary field must be skipped as data, not taken as the
            // line end.
            byte[] arr = Bytes("ot_set x ", 31, 2, 0, "\r\n", " \"q\"\r\not_del y\r\n");
            int i = 0;
            SOLTAZOProtocol.GetStrPar(arr, ref i);
            Assert.True(SOLTAZOProtocol.NextCmd(arr, ref i));
            Assert.Equal("", SOLTAZOProtocol.GetStrPar(arr, ref i));   // the '\n' is left for the next read to stop on
            Assert.True(SOLTAZOProtocol.NextCmd(arr, ref i));
            Assert.Equal("ot_del", SOLTAZOProtocol.GetStrPar(arr, ref i));
            Assert.Equal("y", SOLTAZOProtocol.GetStrPar(arr, ref i));
            Assert.True(SOLTAZOProtocol.NextCmd(arr, ref i));
            Assert.True(SOLTAZOProtocol.NextCmd(arr, ref i));
            // NextCmd returns false only once the index has run off the buffer.
            Assert.False(SOLTAZOProtocol.NextCmd(arr, ref i));
        }

        [Fact]
        public void ATruncatedBinaryFieldGivesWhatRemains()
        {
            // The field claims ten bytes but only three follow.
            byte[] arr = Bytes(31, 10, 0, "abc");
            int i = 0;
            Assert.Equal(Bytes("abc"), SOLTAZOProtocol.GetPar(arr, ref i));
            Assert.Equal(arr.Length, i);
        }

        [Fact]
        public void NumbersThatDoNotParseGiveZero()
        {
            // Both "x" and a value too large for an int read as 0, while 1 and 0 read as true and
            // false.
            byte[] arr = Bytes("42 x 99999999999 1 0\r\n");
            int i = 0;
            Assert.Equal(42, SOLTAZOProtocol.GetIntPar(arr, ref i));
            Assert.Equal(0, SOLTAZOProtocol.GetIntPar(arr, ref i));
            Assert.Equal(0, SOLTAZOProtocol.GetIntPar(arr, ref i));
            Assert.True(SOLTAZOProtocol.GetBoolPar(arr, ref i));
            Assert.False(SOLTAZOProtocol.GetBoolPar(arr, ref i));
            Assert.Equal(0, SOLTAZOProtocol.GetIntPar(arr, ref i));     // the line end
        }

        [Fact]
        public void ACommandSplitOverTwoReadsIsAppliedOnceWhole()
        {
            using (Inspector o = new Inspector())
            {
                byte[] arr = Bytes("ot_get \"Frag\" \" \" ", 31, 5, 0, "{\\rtf", "\r\n");
                // The first 12 bytes end inside the quoted name "Frag", so nothing may be stored
                // yet.
                o.Addin.OTProcessCommands(arr.Take(12).ToArray());
                Assert.Empty(o.Addin.htTemplates);
                o.Addin.OTProcessCommands(arr.Skip(12).ToArray());
                Assert.Equal(Bytes("{\\rtf"), ((AddinModule.Tpt)o.Addin.htTemplates["Frag"]).Contents);
                Inspector.Pump();
                Assert.Equal(new object[] { "Frag" }, o.Combo.Items.Cast<object>());
            }
        }
    }

    public class TemplateTextTests
    {
        /// <summary>
        /// One instance is shared by both tests in this class.
        /// </summary>
        static readonly AddinModule addin = new AddinModule();

        [Fact]
        public void KnownFieldsAreFilledUnknownOnesStayAndTheLastParagraphGoes()
        {
            // saUsrDat is built in step with saUsrFld, so "Anna" lands at the index of "givenname"
            // and every other field is empty.
            addin.saUsrDat = addin.saUsrFld.Select(f => f == "givenname" ? "Anna" : "").ToArray();
            Assert.Equal("{\\rtf1 Dear Anna (no-such-field)\r\n}\r\n",
                addin.ProcessTemplate("{\\rtf1 Dear (first-name) (no-such-field)\\par\r\n}\r\n"));
        }

        [Fact]
        public void TextBecomesRtfWithEscapedCharactersAndParagraphs()
        {
            // ü (code 252) is written as the escape \'FC, and each CR LF becomes \par followed by
            // CR LF.
            Assert.Equal("M\\'FCller\\par\r\nline 2", addin.Text2Rtf("Müller\r\nline 2"));
            RichTextBox rb = new RichTextBox();
            rb.Rtf = "{\\rtf1\\ansi " + addin.Text2Rtf("Müller Straße") + "}";
            Assert.Equal("Müller Straße", rb.Text);
        }
    }
}
