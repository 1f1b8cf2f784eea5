using Newtonsoft.Json;
using System;
using System.Text;

namespace CALTETIX.IPC.Pipe.Utils
{
    /// <summary>
    /// 对象与字节数组的相互转换（JSON，接口类型的成员带类型名）
    /// </summary>
    internal static class ObjectSerializerUtil
    {
        private static readonly JsonSerializerSettings _Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
        };

        public static byte[] ObjectToBytes(object obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, _Settings));
        }

        /// <summary>
        /// 空数据或无法解析的数据返回默认值
        /// </summary>
        public static T BytesToObject<T>(byte[] data)
        {
            if (data == null || data.Length == 0)
                return default(T);
            try
            {
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), _Settings);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
