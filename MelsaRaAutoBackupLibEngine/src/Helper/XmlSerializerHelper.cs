using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine.Helper
{
    // Serializes objects of type T to XML strings and back.
    public class XmlSerializerHelper<T>
    {
        // the object type that is serialized
        private readonly Type _type;

        /// <summary>
        /// Default standard constructor where the object type is determined
        /// </summary>
        public XmlSerializerHelper()
        {
            _type = typeof(T);
        }

        /// <summary>
        /// Serialize an object to XML
        /// </summary>
        /// <param name="xmlObject"></param>
        /// <returns></returns>
        public string ToXML(object xmlObject)
        {
            // A new serializer is built on every call; nothing is cached between calls.
            var xmlSerializer = new XmlSerializer(_type);
            using var stringWriter = new StringWriter();
            // The writer is disposed before the string is read, so all buffered output is in it;
            // XmlWriter writes a UTF-16 declaration because StringWriter is UTF-16.
            using (var writer = XmlWriter.Create(stringWriter))
            {
                xmlSerializer.Serialize(writer, xmlObject);
            }
            return stringWriter.ToString();
        }

        /// <summary>
        /// Deserialize an xml string to an object
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public T FromXML(string xml)
        {
            var xmlSerializer = new XmlSerializer(_type);
            using var stringReader = new StringReader(xml);
            using var reader = XmlReader.Create(stringReader);
            // The cast throws if the XML holds a type that is not T; nothing here catches it.
            return (T)xmlSerializer.Deserialize(reader);
        }
    }
}
