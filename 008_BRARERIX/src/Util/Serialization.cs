using System;
using System.IO;
using System.Xml.Serialization;

namespace Util
{
    /// <summary>
    /// Reads and writes objects as XML files.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// Writes obj of the given type to an XML file.
        /// </summary>
        public static void SerializeToXML(Type type, object obj, string fileName)
        {
            var serializer = new XmlSerializer(type);
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                serializer.Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Reads an object of the given type from an XML file.
        /// </summary>
        public static object DeserializeFromXML(Type type, string fileName)
        {
            var serializer = new XmlSerializer(type);
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return serializer.Deserialize(stream);
            }
        }
    }
}
