using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PelviDex.Utils
{
    /// <summary>
    /// DataContract JSON, so the models' DataMember names are the JSON names.
    /// </summary>
    public class ConfigHelper
    {
        public static string GetJson<T>(T obj)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
