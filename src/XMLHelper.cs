/*
 * Builds and reads XML through one XDocument plus a cursor element that marks where new children
 * and attributes go. The name constructor creates an empty root and points the cursor at it, while
 * the byte-array constructors parse UTF-8 data from an offset and point the cursor at the parsed
 * root. BeginNode appends a child under the cursor and descends into it, and EndNode climbs back.
 * The SetAttribute methods write onto whatever element the cursor holds, so calls must nest in
 * matching Begin/End order. XmlToArray serializes the result, and static helpers join byte arrays
 * and parse attribute strings into integers.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Reflection;

namespace DataXmlHelper
{
    public sealed class XMLHelper
    {
        public XDocument Document
        {
            get { return doc; }
        }

        /// <summary>
        /// Backing document; it stays null when a byte-array constructor fails or finds no bytes
        /// after the offset, which GetRootElement, GetAllElements and ToString check for.
        /// </summary>
        XDocument doc;
        /// <summary>
        /// Cursor element: the parent for the next BeginNode and the target of every SetAttribute
        /// call; it starts at the root.
        /// </summary>
        XElement node;

        public XMLHelper(string name)
        {
            doc = new XDocument();
            doc.Add(new XElement(name));
            node = doc.Root;
        }

        /// <summary>
        /// When IsExtra is set, the decoded text is cut just after the last occurrence of the
        /// root's closing tag before parsing, dropping whatever follows it; otherwise the bytes
        /// from index on are parsed whole. Any exception leaves doc and node null.
        /// </summary>
        public XMLHelper(byte[] data, int index, bool IsExtra)
        {
            try
            {
                if (IsExtra)
                {

                    var text = Encoding.UTF8.GetString(data, index, data.Length - index);
                    string xml="";

                    // Starts five characters past the beginning of the first "?>"; the text up to
                    // the next space in this result is then used as the root's tag name.
                    string fromRoot = text.Substring(text.IndexOf("?>")+5);

                    // Builds the closing-tag search string as the characters before the first
                    // space plus ">". Example: if fromRoot begins "Root attr=", closingTag is
                    // "Root>", matching the tail of "</Root>". If fromRoot has no space, Substring
                    // throws and the catch leaves doc null.
                    string closingTag = fromRoot.Substring(0, fromRoot.IndexOf(" ")) + ">";
                    // LastIndexOf takes the final match, so nested elements with the same name do
                    // not end the text early; a result of zero or -1 falls to the self-closing
                    // branch.
                    int closeIndex = text.LastIndexOf(closingTag);
                    if (closeIndex > 0)
                    {
                        // Keeps everything through the end of the closing tag. Example: with
                        // "Root>" found at position 40, characters 0 through 44 are kept.
                        xml=text.Substring(0, closeIndex + closingTag.Length);
                    }
                    else
                    {
                        // If no closing tag is found, the text is assumed to end at the first
                        // "/>", meaning a self-closing root, and keeps both of its characters.
                        int end = text.IndexOf("/>") + "/>".Length;
                        xml = text.Substring(0, end);
                    }

                    // Re-encodes the trimmed text so XDocument.Load can read it from a stream.
                    byte[] buf = Encoding.UTF8.GetBytes(xml);
                    MemoryStream ms = new MemoryStream(buf);
                    
                    doc = XDocument.Load(ms);

                    ms.Close();
                }
                else
                {
                    // Bytes from index to the end; zero or less returns without an exception,
                    // leaving doc and node null.
                    int iSize = data.Length - index;
                    if (iSize <= 0)
                        return;

                    // Copies the tail into its own buffer so the stream holds only the bytes from
                    // index on.
                    byte[] buf = new byte[iSize];
                    Array.Copy(data, index, buf, 0, iSize);
                    MemoryStream ms = new MemoryStream(buf);
                    
                    doc = XDocument.Load(ms);
                    
                    ms.Close();
                }
                node = doc.Root;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Parses data from index to its end as XML, with index defaulting to 0. An empty tail or
        /// any parse failure leaves doc and node null, which GetRootElement and ToString report as
        /// null and "".
        /// </summary>
        public XMLHelper(byte[] data, int index = 0)
        {
            try
            {
                int iSize = data.Length - index;
                if (iSize <= 0)
                    return;

                byte[] buf = new byte[iSize];
                Array.Copy(data, index, buf, 0, iSize);
                MemoryStream ms = new MemoryStream(buf);

                doc = XDocument.Load(ms);
                node = doc.Root;

                ms.Close();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Appends a new child to the cursor and moves the cursor into it; EndNode returns to the
        /// parent.
        /// </summary>
        public void BeginNode(string key)
        {
            XElement ele = new XElement(key);
            node.Add(ele);
            node = ele;
        }

        /// <summary>
        /// Same as BeginNode(key), then copies each public field of item onto the new element as an
        /// attribute named after the field; properties are not read because only GetFields is used.
        /// A null item throws after the element has already been added and entered.
        /// </summary>
        public void BeginNode(string key, object item)
        {
            XElement ele = new XElement(key);
            node.Add(ele);
            node = ele;

            Type t = item.GetType();
            FieldInfo[] fieldInfo = t.GetFields();

            foreach (var field in fieldInfo)
            {
                node.SetAttributeValue(field.Name, field.GetValue(item));
            }
        }

        /// <summary>
        /// Moves the cursor to its parent; at the root it stays put, so extra EndNode calls have no
        /// effect.
        /// </summary>
        public void EndNode()
        {
            if (node.Parent == null)
                return;
            node = node.Parent;
        }

        /// <summary>
        /// Writes value as a string attribute on the cursor: byte arrays become uppercase hex with
        /// two digits per byte, strings lose every NUL character, and other values go through
        /// Convert.ToString. Example: new byte[] { 0x0A, 0xFF } becomes "0AFF". Any exception,
        /// including GetType on a null value, writes an empty attribute instead.
        /// </summary>
        public void SetAttribute(string name, dynamic value)
        {
            try
            {
                Type type = value.GetType();
                if(type.Name == "Byte[]")
                {
                    var temp = (byte[])value;
                    var hexValueString = new StringBuilder();
                    foreach (var b in temp)
                    {
                        hexValueString.AppendFormat("{0:X2}", b);
                    }
                    node.SetAttributeValue(name, hexValueString.ToString());
                }
                else if(value is string)
                {

                    var temp=(string)value;
                    temp=temp.Replace("\0", "");

                    
                    node.SetAttributeValue(name, temp);
                }
                else
                {
                    node.SetAttributeValue(name, Convert.ToString(value));
                }
            }
            catch (System.Exception)
            {
                node.SetAttributeValue(name, "");
            }
        }
        
        /// <summary>
        /// Like SetAttribute but without a catch: a string holding any of the eight listed control
        /// characters is written as an empty attribute and the method returns false, and every
        /// other case returns true. Values that are neither strings nor byte arrays go to
        /// SetAttributeValue directly, so XAttribute formats them rather than Convert.ToString, and
        /// a null value throws to the caller.
        /// </summary>
        public bool SetAttributeEx(string name, dynamic value)
        {

            Type type = value.GetType();
            if (type.Name == "Byte[]")
            {
                var temp = (byte[])value;
                var hexValueString = new StringBuilder();
                foreach (var b in temp)
                {
                    hexValueString.AppendFormat("{0:X2}", b);
                }
                node.SetAttributeValue(name, hexValueString.ToString());
            }
            else if (type.Name == "String")
            {
                string temp = value.ToString();
                if (temp.Contains("\0") || temp.Contains("\a") || temp.Contains("\b") ||
                    temp.Contains("\t") || temp.Contains("\n") || temp.Contains("\v") ||
                    temp.Contains("\f") || temp.Contains("\r"))
                {
                    // \0, \a, \b, \t, \n, \v, \f , \r
                    // 이 값들은 오류가 날수 있습니다...... 일단 패스
                    node.SetAttributeValue(name, "");
                    return false;
                }
                else
                {
                    node.SetAttributeValue(name, value);
                }
            }
            else
            {
                node.SetAttributeValue(name, value);
            }

            return true;
        }

        /// <summary>
        /// Serializes the whole document, not just the cursor's subtree, through XDocument.Save; a
        /// null doc or a failed save returns null.
        /// </summary>
        public byte[] XmlToArray()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                doc.Save(ms);
                byte[] buf = ms.ToArray();
                ms.Close();
                return buf;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public XElement GetRootElement()
        {
            return (Document == null) ? null : Document.Root;
        }

        public List<XElement> GetAllElements()
        {
            // Descendants includes the root and every nested element in document order; with no
            // document the list is empty.
            return (Document != null) ? Document.Descendants().ToList() : new List<XElement>();
        }

        /// <summary>
        /// Returns the attribute's text, or "" when it is absent.
        /// </summary>
        public static string GetAttribute(XElement element, string name)
        {

            return XMLHelperEx.GetAttribute(element, name, "");
        }

        public static dynamic GetAttribute(XElement element, string name, dynamic defaultValue)
        {
            return XMLHelperEx.GetAttribute(element, name, defaultValue);
        }

        public void PrintDocument()
        {
            Console.WriteLine(ToString());
        }

        /// <summary>
        /// Declared with new rather than override, so a call through an object reference returns
        /// the default type name instead of the XML.
        /// </summary>
        public new string ToString()
        {

            return (doc != null) ? doc.ToString() : "";
        }

        /// <summary>
        /// Concatenates the arrays in argument order, skipping null entries: the first pass sums
        /// lengths to size the result, and the second copies each array at the running offset.
        /// Example: {1,2}, null, {3} gives {1,2,3}. A total of zero, including when every entry is
        /// null or empty, returns null rather than an empty array.
        /// </summary>
        public static byte[] SumArray(params byte[][] list)
        {
            int i = 0;
            foreach (byte[] ls in list)
            {
                if (ls == null)
                    continue;
                i += ls.Length;
            }
            if (i == 0) return null;

            byte[] ret = new byte[i];

            i = 0;
            foreach (byte[] ls in list)
            {
                if (ls == null)
                    continue;
                Array.Copy(ls, 0, ret, i, ls.Length);
                i += ls.Length;
            }
            return ret;
        }

        /// <summary>
        /// An empty string maps to 0; other text goes to Convert, which throws on non-numeric or
        /// out-of-range input and returns 0 for null. The same rule holds for each To helper below.
        /// </summary>
        public static byte ToByte(string value)
        {
            if (value == "")
                return 0;
            return Convert.ToByte(value);
        }

        public static ushort ToUInt16(string value)
        {
            if (value == "")
                return 0;
            return Convert.ToUInt16(value);
        }

        public static short ToInt16(string value)
        {
            if (value == "")
                return 0;
            return Convert.ToInt16(value);
        }

        public static int ToInt32(string value)
        {
            if (value == "")
                return 0;
            return Convert.ToInt32(value);
        }

        public static uint ToUInt32(string value)
        {
            if (value == "")
                return 0;
            return Convert.ToUInt32(value);
        }

        public static ulong ToUInt64(string value)
        {
            if (value == "")
                return 0;
            return Convert.ToUInt64(value);
        }
    }
}
