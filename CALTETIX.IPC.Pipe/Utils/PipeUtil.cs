using System;
using System.IO;
using System.IO.Pipes;

namespace CALTETIX.IPC.Pipe.Utils
{
    /// <summary>
    /// 管道工具：字节模式下每个数据包以4字节长度为帧头
    /// </summary>
    internal static class PipeUtil
    {
        /// <summary>
        /// 判断管道是否存在（能否连接）
        /// </summary>
        public static bool PipeIsExist(string address)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", address, PipeDirection.Out))
                {
                    client.Connect(100);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void WriteFrame(Stream stream, byte[] data)
        {
            byte[] frame = new byte[4 + data.Length];
            BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
            data.CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// 读取一帧，连接关闭时返回null
        /// </summary>
        public static byte[] ReadFrame(Stream stream)
        {
            byte[] head = ReadExactly(stream, 4);
            return head == null ? null : ReadExactly(stream, BitConverter.ToInt32(head, 0));
        }

        private static byte[] ReadExactly(Stream stream, int length)
        {
            byte[] buffer = new byte[length];
            int offset = 0;
            while (offset < length)
            {
                int read = stream.Read(buffer, offset, length - offset);
                if (read == 0)
                    return null;
                offset += read;
            }
            return buffer;
        }
    }
}
