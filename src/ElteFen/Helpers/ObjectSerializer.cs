/*
 * Converts objects to and from UTF-8 XML strings with XmlSerializer. Both directions swallow
 * errors and return an empty string or default(T), so callers cannot tell a failure from empty
 * input.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ElteFen.Helpers
{
    public static class ObjectSerializer
    {
        /// <summary>
        /// 对象转XML字符串
        /// </summary>
        public static string ObjToXmlStr(object obj)
        {
            // Null gives an empty string, the same result as a failed serialization.
            if (obj == null) return string.Empty;
            var serializer = new XmlSerializer(obj.GetType());
            // UTF8Encoding(false) writes no byte-order mark, so the decoded string starts directly
            // with the XML declaration.
            using (var stream = new MemoryStream())
            using (var xmlTextWriter = new XmlTextWriter(stream, new UTF8Encoding(false)))
            {
                try
                {
                    serializer.Serialize(xmlTextWriter, obj);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
                catch
                {
                    return string.Empty;
                }
            }
        }


        /// <summary>
        /// XMl到对象
        /// </summary>
        public static T XmlStrToObj<T>(string xmlStr)
        {
            if (string.IsNullOrEmpty(xmlStr))
            {
                return default(T);
            }
            try
            {
                var ser = new XmlSerializer(typeof(T));
                // A document containing a DTD makes the reader throw, and the catch turns that
                // into default(T).
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlStr)))
                using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    return (T)ser.Deserialize(reader);
                }
            }
            catch
            {
                return default(T);
            }
        }
    }
}
