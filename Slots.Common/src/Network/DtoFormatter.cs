/*
 * Turns DTOs into UTF-8 JSON bytes for requests and reads JSON text back into the type the caller
 * asks for.
 */
using System;
using System.Text;
using ApiCommunication.Network;
using Newtonsoft.Json;

namespace Slots.Common.Network
{
    /// <summary>
    /// JSON (Newtonsoft, member names as written) both ways.
    /// </summary>
    public class DtoFormatter : IDtoFormatter
    {
        public object Deserialize(Type type, string strData)
        {
            return JsonConvert.DeserializeObject(strData, type);
        }

        public byte[] Serialize(object dto)
        {
            // GetBytes adds no byte-order mark, so the bytes are the JSON text alone.
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dto));
        }
    }
}
