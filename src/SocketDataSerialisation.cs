/*
 * Turns SCRksvSocketData into XML text and back for the socket exchange in Sign.
 */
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

        /// <summary>
        /// Returns null on any failure, including text that is empty or only part of a document.
        /// </summary>
        public static SCRksvSocketData StringToObject(string utf8Str)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SCRksvSocketData));
                Stream m = Tools.StringToStream(utf8Str);
                return (SCRksvSocketData)serializer.Deserialize(m);
            }
            catch { }
            return null;
        }

        // The reply may come in several reads: read until it is whole or the stream ends.
        public static SCRksvSocketData StreamToObject(Stream stream)
        {
            byte[] buffer = new byte[2048];
            MemoryStream received = new MemoryStream();
            SCRksvSocketData data = null;
            // Every read re-parses all bytes so far. A 5000-byte reply takes three reads of up to
            // 2048 bytes and three parse attempts. Decoding the whole array each time keeps a
            // UTF-8 character split across reads from being broken. If the stream ends first, the
            // result is null.
            for (int count; data == null && (count = stream.Read(buffer, 0, buffer.Length)) > 0; )
            {
                received.Write(buffer, 0, count);
                data = StringToObject(Encoding.UTF8.GetString(received.ToArray()));
            }
            return data;
        }
    }
}
