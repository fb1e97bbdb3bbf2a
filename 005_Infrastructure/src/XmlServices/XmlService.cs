/*
 * XML serialisation for the documents the cockpit exchanges: a document class derives from
 * XmlService, writes itself with GetXmlString/ToXmlString and is read back with ToDocument.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace XmlServices
{
    public class XmlService
    {
        /// <summary>
        /// Each call builds a new XmlSerializer for T; the file's root element must match what T
        /// serialises to.
        /// </summary>
        public static T ToDocument<T>(string filename)
        {
            using (var reader = XmlReader.Create(filename))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static T FromXmlString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>
        /// Serialises any T, not only this object.
        /// </summary>
        public string GetXmlString<T>(T document)
        {
            using (var writer = new Utf8StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, document);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Uses the runtime type, so the members of the derived document class are written.
        /// </summary>
        public string ToXmlString()
        {
            using (var writer = new Utf8StringWriter())
            {
                new XmlSerializer(GetType()).Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Overwrites any file of that name.
        /// </summary>
        public void Save(string filename)
        {
            File.WriteAllText(filename, ToXmlString());
        }

        /// <summary>
        /// A plain StringWriter reports UTF-16, which XmlSerializer writes into the XML
        /// declaration. Reporting UTF-8 makes the declaration match the UTF-8 text that Save
        /// writes.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
