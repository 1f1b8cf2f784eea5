using CALTETIX.IPC.Pipe.Utils;

namespace CALTETIX.IPC.Pipe.Extensions
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// 序列化为字节数组
        /// </summary>
        public static byte[] ToBytes(this object obj)
        {
            return ObjectSerializerUtil.ObjectToBytes(obj);
        }
    }
}
