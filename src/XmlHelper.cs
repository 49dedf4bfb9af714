using System.IO;
using System.Xml.Serialization;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate
{
    /// <summary>
    /// Writes and reads objects as XML files, such as the template description files.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Writes the object to the file, replacing it if it exists.
        /// </summary>
        /// <param name="obj">The object to write.</param>
        /// <param name="filePath">The file's path.</param>
        public static void SerializeObject<T>(T obj, string filePath)
        {
            using (var stream = File.Create(filePath))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Reads an object from the file.
        /// </summary>
        /// <param name="filePath">The file's path.</param>
        /// <returns>The object read.</returns>
        public static T DeSerializeObject<T>(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
