/*
 * Builds a document through the cursor API, frames its bytes between a two-byte header and three
 * trailing bytes, and parses that packet back. It then prints each element's oid and title, maps
 * the CAMERA element onto a Camera object and dumps the whole document to the console.
 */
using System;
using System.Runtime.InteropServices;
using DataXmlHelper;

namespace Example
{
    /// <summary>
    /// XmlToObj fills these public fields from attributes of the same name; the tests show a
    /// ByValArray size padding short values with zero bytes and cutting long ones.
    /// </summary>
    public class Camera
    {
        public byte[] oid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] code;
        public int channel;
        public string title;
    }

    class Program
    {
        static void Main()
        {
            // Build a document with the cursor, as a sender would.
            XMLHelper xml = new XMLHelper("NVR");
            xml.SetAttribute("version", 3);
            // The tests show trailing NUL characters being dropped, so this is written as "front
            // door".
            xml.SetAttribute("name", "front door\0\0\0");
            xml.SetAttribute("oid", "0102030405060708090A".oidArray());
            // The Camera's public fields become INFO's attributes; EndNode then returns the cursor
            // to the root, so CAMERA is added as INFO's sibling.
            xml.BeginNode("INFO", new Camera { channel = 2, title = "lobby" });
            xml.EndNode();
            xml.BeginNode("CAMERA");
            xml.SetAttribute("oid", "A1A2A3A4A5A6A7A8A9AA".oidArray());
            xml.SetAttribute("code", "CAM-1");
            xml.SetAttribute("channel", 4);
            xml.SetAttribute("title", "yard");
            xml.EndNode();

            // Send it between a header and trailing bytes, then parse it back.
            byte[] packet = XMLHelper.SumArray(new byte[] { 0xAA, 0x55 }, xml.XmlToArray(), new byte[] { 0, 0, 0xFF });
            // Offset 2 skips the 0xAA 0x55 header, and true lets parsing succeed despite the bytes
            // after the closing root tag.
            XMLHelper received = new XMLHelper(packet, 2, true);

            foreach (var element in received.GetAllElements())
            {
                Console.WriteLine("{0}: oid={1} title={2}", element.Name, XMLHelper.GetAttribute(element, "oid"), XMLHelper.GetAttribute(element, "title", "-"));
            }

            // XmlToObj returns object, so the cast is needed.
            Camera camera = (Camera)received.GetRootElement().Element("CAMERA").XmlToObj<Camera>();
            Console.WriteLine("camera oid={0} code={1} channel={2} title={3}", camera.oid.oidString(), BitConverter.ToString(camera.code), camera.channel, camera.title);
            received.PrintDocument();
        }
    }
}
