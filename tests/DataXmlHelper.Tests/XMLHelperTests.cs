/*
 * Tests exercise XMLHelper from end to end. They cover building documents with the
 * BeginNode/SetAttribute/EndNode cursor and parsing byte buffers at an offset, with and without
 * trailing bytes. They also check attribute lookup with defaults, mapping attributes onto objects,
 * oid hex conversion, array joining, numeric parsing and console printing. Each test builds its
 * own helper, and only PrintsDocument touches shared state, by redirecting Console.Out.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace DataXmlHelper.Tests
{
    public class XMLHelperTests
    {
        /// <summary>
        /// Each field probes one XmlToObj rule: an unparsable value, plain conversions, hex
        /// decoding, and zero padding and truncation to a ByValArray size.
        /// </summary>
        public class Item
        {
            public int bad;
            public int number;
            public string text;
            public byte[] oid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] padded;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] cut;
        }

        public class Sized
        {
            public int size;
            public Sized(int size) { this.size = size; }
        }

        [Fact]
        public void BuildsDocumentWithCursor()
        {
            XMLHelper xml = new XMLHelper("ROOT");
            xml.BeginNode("CHILD");
            xml.SetAttribute("id", new byte[] { 0x0A, 0xFF });
            xml.SetAttribute("name", "ab\0\0");
            xml.SetAttribute("count", 12);
            xml.SetAttribute("none", null);
            // The first EndNode leaves CHILD. The two extra calls at the root change nothing, so
            // "top" still lands on ROOT.
            xml.EndNode();
            xml.EndNode();
            xml.EndNode();
            xml.SetAttribute("top", 1);

            // The expected text shows the trailing NULs stripped, the bytes written as uppercase
            // hex, and null written as an empty value.
            Assert.Equal("<ROOT top=\"1\">\n  <CHILD id=\"0AFF\" name=\"ab\" count=\"12\" none=\"\" />\n</ROOT>", xml.ToString());
            // Reloading the serialized bytes must give the same text, so XmlToArray and ToString
            // agree.
            Assert.Equal(xml.ToString(), XDocument.Load(new MemoryStream(xml.XmlToArray())).ToString());
        }

        [Fact]
        public void BeginNodeWritesPublicFields()
        {
            XMLHelper xml = new XMLHelper("ROOT");
            xml.BeginNode("ITEM", new Item { number = 5 });

            XElement item = xml.GetRootElement().Element("ITEM");
            Assert.Equal("5", item.Attribute("number").Value);
            // The null string field is left out rather than written as an empty attribute.
            Assert.Null(item.Attribute("text"));

            // No EndNode followed ITEM, so the cursor is still inside it and SIZED nests under
            // ITEM.
            xml.BeginNode("SIZED", new Sized(3));
            Assert.Equal("3", item.Element("SIZED").Attribute("size").Value);
        }

        [Fact]
        public void SetAttributeExRefusesControlCharacters()
        {
            XMLHelper xml = new XMLHelper("ROOT");

            Assert.True(xml.SetAttributeEx("a", "plain"));
            Assert.False(xml.SetAttributeEx("b", "tab\there"));
            Assert.Equal("<ROOT a=\"plain\" b=\"\" />", xml.ToString());
        }

        [Fact]
        public void ParsesBufferFromOffset()
        {
            byte[] data = XMLHelper.SumArray(new byte[] { 1, 2 }, Encoding.UTF8.GetBytes("<ROOT a=\"1\"><C /></ROOT>"));

            Assert.Equal("1", new XMLHelper(data, 2).GetRootElement().Attribute("a").Value);
            // GetAllElements includes the root, so ROOT plus C gives 2.
            Assert.Equal(2, new XMLHelper(data, 2, false).GetAllElements().Count);
            // An offset at or past the end, offset 0 (the leading bytes 1, 2 are not XML) and
            // non-XML input all leave Document null; the accessors then return null or empty
            // instead of throwing.
            foreach (XMLHelper xml in new[] { new XMLHelper(data, data.Length), new XMLHelper(data, data.Length + 1, false), new XMLHelper(data, 0), new XMLHelper(Encoding.UTF8.GetBytes("not xml"), 0, false) })
            {
                Assert.Null(xml.Document);
                Assert.Null(xml.GetRootElement());
                Assert.Empty(xml.GetAllElements());
                Assert.Null(xml.XmlToArray());
            }
        }

        [Fact]
        public void ParsesBufferWithTrailingBytes()
        {
            XMLHelper closed = new XMLHelper("ROOT");
            closed.SetAttribute("a", 1);
            closed.BeginNode("C");
            XMLHelper selfClosing = new XMLHelper("ROOT");
            selfClosing.SetAttribute("a", 2);
            // The trailing bytes include a zero, 0xFF and a stray '>' that must not be taken as
            // part of the document.
            byte[] trailing = { 0, 0xFF, (byte)'>' };

            // The leading 9 is skipped by offset 1. Closed has a child, so its root ends with a
            // closing tag, while selfClosing's root is self-closing; both forms must be recovered.
            XMLHelper parsed = new XMLHelper(XMLHelper.SumArray(new byte[] { 9 }, closed.XmlToArray(), trailing), 1, true);
            Assert.Equal(closed.ToString(), parsed.ToString());
            parsed = new XMLHelper(XMLHelper.SumArray(selfClosing.XmlToArray(), trailing), 0, true);
            Assert.Equal(selfClosing.ToString(), parsed.ToString());
        }

        [Fact]
        public void ReadsAttributes()
        {
            XElement element = XElement.Parse("<C a=\"x\" />");

            Assert.Equal("x", XMLHelper.GetAttribute(element, "a"));
            // A missing attribute and a null element both give an empty string.
            Assert.Equal("", XMLHelper.GetAttribute(element, "b"));
            Assert.Equal("", XMLHelper.GetAttribute(null, "a"));
            Assert.Equal("x", XMLHelper.GetAttribute(element, "a", 7));
            // With a default, a miss returns the default as given (the int 7), while a hit returns
            // the string value.
            Assert.Equal(7, XMLHelper.GetAttribute(element, "b", 7));
            Assert.Equal(7, XMLHelper.GetAttribute(null, "a", 7));
            Assert.Equal("x", element.GetAttribute("a", 7));
            Assert.Equal(7, element.GetAttribute("b", 7));
            // The extension form also accepts a null receiver.
            Assert.Equal(7, ((XElement)null).GetAttribute("a", 7));
        }

        [Fact]
        public void ReadsElementIntoObject()
        {
            // "bad" cannot become an int, so the field stays 0 instead of throwing. "padded" is
            // zero-filled to 4 bytes, "cut" is truncated to 2, and "extra" has no matching field
            // and is ignored.
            XElement element = XElement.Parse("<C bad=\"x\" number=\"12\" text=\"hi\" oid=\"0102030405060708090A\" padded=\"ab\" cut=\"abc\" extra=\"1\" />");

            Item item = (Item)element.XmlToObj<Item>();
            Assert.Equal(0, item.bad);
            Assert.Equal(12, item.number);
            Assert.Equal("hi", item.text);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, item.oid);
            Assert.Equal(new byte[] { (byte)'a', (byte)'b', 0, 0 }, item.padded);
            Assert.Equal(new byte[] { (byte)'a', (byte)'b' }, item.cut);
        }

        [Fact]
        public void ConvertsOid()
        {
            // The lowercase 'b' is accepted on input, and oidString writes it back in uppercase.
            byte[] oid = "00FF0A1B2C3D4E5F6A7b".oidArray();

            Assert.Equal("00FF0A1B2C3D4E5F6A7B", oid.oidString());
            // The four-character string throws instead of yielding a shorter array.
            Assert.Throws<ArgumentOutOfRangeException>(() => "00FF".oidArray());
        }

        [Fact]
        public void SumArrayJoinsAndSkipsNulls()
        {
            Assert.Equal(new byte[] { 1, 2, 3 }, XMLHelper.SumArray(new byte[] { 1, 2 }, null, new byte[] { 3 }));
            // If nothing non-empty remains, the result is null rather than an empty array.
            Assert.Null(XMLHelper.SumArray(null, new byte[0]));
        }

        [Fact]
        public void ConvertsNumbers()
        {
            // An empty string converts to 0, while non-numeric text throws FormatException.
            Assert.Equal(0, XMLHelper.ToByte(""));
            Assert.Equal(0, XMLHelper.ToUInt16(""));
            Assert.Equal(0, XMLHelper.ToInt16(""));
            Assert.Equal(0, XMLHelper.ToInt32(""));
            Assert.Equal(0u, XMLHelper.ToUInt32(""));
            Assert.Equal(0ul, XMLHelper.ToUInt64(""));
            Assert.Equal(300, XMLHelper.ToInt32("300"));
            Assert.Throws<FormatException>(() => XMLHelper.ToByte("x"));
            Assert.Throws<FormatException>(() => XMLHelper.ToUInt16("x"));
            Assert.Throws<FormatException>(() => XMLHelper.ToInt16("x"));
            Assert.Throws<FormatException>(() => XMLHelper.ToInt32("x"));
            Assert.Throws<FormatException>(() => XMLHelper.ToUInt32("x"));
            Assert.Throws<FormatException>(() => XMLHelper.ToUInt64("x"));
        }

        [Fact]
        public void PrintsDocument()
        {
            XMLHelper xml = new XMLHelper("ROOT");
            xml.BeginNode("C");
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                xml.PrintDocument();
                xml.GetRootElement().PrintDocument();
            }
            finally
            {
                // Console.Out is restored in finally so a failed print cannot leave later tests
                // writing to the buffer.
                Console.SetOut(console);
            }

            // The document and the root element each print their ToString text followed by a
            // newline.
            Assert.Equal(xml.ToString() + Environment.NewLine + xml.ToString() + Environment.NewLine, output.ToString());
        }
    }
}
