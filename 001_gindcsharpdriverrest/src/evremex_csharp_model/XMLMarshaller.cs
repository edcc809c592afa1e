/*
 * Reads XML text into an object of type T, building a new XmlSerializer for each call.
 */
using System.IO;
using System.Xml.Serialization;

namespace evremex_csharp_model
{
    public class XMLMarshaller
    {
        public static T unmarshall<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
