/*
 * Extension methods that read attribute values out of XElements and convert between ten-byte
 * arrays and hex strings; XMLHelper's static GetAttribute overloads forward to the one here.
 * XmlToObj creates a T and fills its public fields whose names match attribute names, converting
 * each value by the field's type. oidArray and oidString turn twenty hex digits into ten bytes and
 * back.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DataXmlHelper
{
    public static class XMLHelperEx
    {
        /// <summary>
        /// Returns the attribute's raw string when present and otherwise defaultValue unchanged, so
        /// the result's runtime type depends on the path taken. A null element throws inside the
        /// try and also yields defaultValue.
        /// </summary>
        public static dynamic GetAttribute(this XElement element, string name, object defaultValue)
        {
            object ovalue = defaultValue;
            try
            {
                XAttribute attr = element.Attribute(name);
                if (attr != null)
                {
                    ovalue = attr.Value;
                }
            }
            catch
            {
            }

            return ovalue;
        }

        public static void PrintDocument(this XElement element)
        {
            Console.WriteLine(element);
        }

        /// <summary>
        /// Builds a T with Activator.CreateInstance, so T must be a value type or have a public
        /// parameterless constructor. It then visits each attribute and sets the public field with
        /// the same local name. Attributes without a matching field are skipped, and a failure on
        /// one attribute is swallowed so the rest still apply. The result is typed object, so
        /// callers cast it to T.
        /// </summary>
        public static object XmlToObj<T>(this XElement element)
        {
            Type mytype = typeof(T);
            Object ret = Activator.CreateInstance(mytype);
            byte[] bval;
            int i, j;
            foreach (XAttribute attr in element.Attributes())
            {
                try
                {
                    FieldInfo info = mytype.GetField(attr.Name.LocalName);
                    if (info == null)
                        continue;
                    if (info.FieldType.IsArray)
                    {
                        // A field named oid is read as twenty hex digits, two per byte, into ten
                        // bytes, the same layout oidArray parses. Example: "0A1B" at the start
                        // gives bval[0] = 0x0A and bval[1] = 0x1B. Shorter text throws in
                        // Substring and the field keeps its default.
                        if (info.Name == "oid")
                        {
                            bval = new byte[10];
                            for (i = 0, j = 0; i < 10; i++, j += 2)
                            {
                                bval[i] = Convert.ToByte(attr.Value.Substring(j, 2), 16);
                            }

                            info.SetValue(ret, bval);
                        }
                        else
                        {
                            switch (info.FieldType.Name)
                            {
                                case "byte[]":
                                case "Byte[]":
                                    try
                                    {
                                        // The attribute text is taken as UTF-8, and the result is
                                        // sized by the field's MarshalAs SizeConst, so shorter
                                        // text is zero-padded and longer text truncated. Example:
                                        // SizeConst 8 and "abc" give those three bytes followed by
                                        // five zeros. A field without MarshalAs makes mas[0] throw
                                        // an exception other than FormatException, so the outer
                                        // catch skips that field.
                                        MarshalAsAttribute[] mas= info.GetCustomAttributes(typeof(MarshalAsAttribute), true) as MarshalAsAttribute[];
                                        byte[] inbuf,outbuf;
                                        inbuf= Encoding.UTF8.GetBytes(attr.Value);
                                        outbuf = new byte[mas[0].SizeConst];
                                        int iCopy = inbuf.Length < mas[0].SizeConst ? inbuf.Length : mas[0].SizeConst;
                                        Array.Copy(inbuf, outbuf, iCopy);
                                        info.SetValue(ret, outbuf);
                                      }
                                    catch (FormatException)
                                    {
                                        continue;
                                    }
                                    break;
                                // Arrays of these element types, and any array type not named
                                // here, are not assigned and keep their default.
                                case "char[]":
                                case "Char[]":
                                case "Boolean[]":
                                case "SByte[]":
                                case "Decimal[]":
                                case "Double[]":
                                case "Int16[]":
                                case "Int32[]":
                                case "Int64[]":
                                case "Single[]":
                                case "UInt16[]":
                                case "UInt32[]":
                                case "UInt64[]":
                                    break;
                            }
                        }
                        // Array fields stop here so the scalar switch below never sees them.
                        continue;
                    }

                    // Byte, the signed and unsigned 16, 32 and 64-bit integers and String are
                    // converted from the attribute text; Boolean, Char, SByte and every other code
                    // leave the field as constructed.
                    switch (Type.GetTypeCode(info.FieldType))
                    {
                        case TypeCode.Empty:
                            break;
                        case TypeCode.Object:
                            break;
                        case TypeCode.DBNull:
                            break;
                        case TypeCode.Boolean:
                            break;
                        case TypeCode.Char:
                            break;
                        case TypeCode.SByte:
                            break;
                        case TypeCode.Byte:
                            info.SetValue(ret, Convert.ToByte(attr.Value));
                            break;
                        case TypeCode.Int16:
                            info.SetValue(ret, Convert.ToInt16(attr.Value));
                            break;
                        case TypeCode.Int32:
                            info.SetValue(ret, Convert.ToInt32(attr.Value));
                            break;
                        case TypeCode.Int64:
                            info.SetValue(ret, Convert.ToInt64(attr.Value));
                            break;
                        case TypeCode.String:
                            info.SetValue(ret, attr.Value);
                            break;
                        case TypeCode.UInt16:
                            info.SetValue(ret, Convert.ToUInt16(attr.Value));
                            break;
                        case TypeCode.UInt32:
                            info.SetValue(ret, Convert.ToUInt32(attr.Value));
                            break;
                        case TypeCode.UInt64:
                            info.SetValue(ret, Convert.ToUInt64(attr.Value));
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }
            return ret;
        }

        public static void ObjToXml<T>(this T obj, string name)
        {
            switch (name)
            {
                case "NVR":
                    break;
                case "DEVICE":
                    break;
                case "CAMERA":
                    break;
                case "ALARM_IN":
                    break;
                case "VIDEO ? ":
                    break;
                case "USER_GROUP":
                    break;
                case "SCHEDULE":
                    break;
                case "BACKUP_SCHEDULE":
                    break;

            }
        }

        /// <summary>
        /// Parses the first twenty characters of oid as hex, two per byte, into ten bytes. Example:
        /// "FF01" at the start gives arr[0] = 255 and arr[1] = 1. Fewer than twenty characters make
        /// Substring throw, and any extra characters are ignored.
        /// </summary>
        public static byte[] oidArray(this string oid)
        {
            byte[] arr = new byte[10];

            for (int i = 0; i < 10; i++)
            {
                arr[i] = (byte)Convert.ToInt32(oid.Substring(i * 2, 2), 16);
            }

            return arr;
        }

        /// <summary>
        /// Formats the first ten bytes as twenty uppercase hex digits, the reverse of oidArray; an
        /// array shorter than ten throws IndexOutOfRangeException.
        /// </summary>
        public static string oidString(this byte[] oid)
        {
            StringBuilder sb = new StringBuilder();
            
            for (int i = 0; i < 10; i++)
            {
                sb.AppendFormat("{0:X2}", oid[i]);
            }

            return sb.ToString();
        }
    }

}
