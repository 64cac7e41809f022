namespace DalveTo
{
    using System.Text;
    using System.IO;

    using System.Xml.Serialization;

    public static class SocketDataSerialisation
    {
        public static string ObjectToString(SCRksvSocketData data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SCRksvSocketData));
            using (MemoryStream m = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(m, Encoding.UTF8))
                {
                    serializer.Serialize(writer, data);
                    m.Seek(0, SeekOrigin.Begin);
                    return Tools.StreamToString(m);
                }
            }
        }

        public static SCRksvSocketData StringToObject(string utf8Str)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SCRksvSocketData));
                MemoryStream m = (MemoryStream)Tools.StringToStream(utf8Str);
                return (SCRksvSocketData)serializer.Deserialize(m);
            }
            catch { }
            return null;
        }
    }
}
