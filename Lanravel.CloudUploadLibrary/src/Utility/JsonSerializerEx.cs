using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Lanravel.CloudUploadLibrary.Utility
{
    public class JsonSerializerEx
    {
        // json 文字列からオブジェクトを作る
        public T ReadObject<T>(string json)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                // Malformed JSON throws here; the upload callers catch it and end in the Error
                // state.
                return (T)serializer.ReadObject(stream);
            }
        }

        // オブジェクトを json 文字列にして、enclose で囲む
        public string WriteObject(object obj, string enclose)
        {
            var serializer = new DataContractJsonSerializer(obj.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                // The upload calls pass "'", so the request body is the UTF-8 JSON text wrapped in
                // single quotes.
                return enclose + Encoding.UTF8.GetString(stream.ToArray()) + enclose;
            }
        }
    }
}
