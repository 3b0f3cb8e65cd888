using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace IXVEVO.Displays.CommandEngine.Util
{
    /// <summary>
    /// Packet payloads: UTF-8 JSON whose root carries its "$type", so the receiver gets back an
    /// object of the type that was sent.
    /// </summary>
    public static class Utilities
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        /// <summary>
        /// Returns null when the object cannot be serialized.
        /// </summary>
        public static MemoryStream SerializeToStream(object data)
        {
            try
            {
                return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, typeof(object), Settings)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static object DeserializeFromStream(byte[] data)
        {
            return JsonConvert.DeserializeObject<object>(Encoding.UTF8.GetString(data), Settings);
        }
    }
}
