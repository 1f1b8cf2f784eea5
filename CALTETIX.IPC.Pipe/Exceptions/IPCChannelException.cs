using System;

namespace CALTETIX.IPC.Pipe.Exceptions
{
    /// <summary>
    /// パイプ通信時に発生する例外を表現するクラス
    /// </summary>
    [Serializable]
    public class IPCChannelException : Exception
    {
        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IPCChannelException()
        {
        }
        #endregion

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        public IPCChannelException(string message) : base(message)
        {
        }
        #endregion

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="innerException">内部例外</param>
        public IPCChannelException(string message, Exception innerException) : base(message, innerException)
        {
        }
        #endregion
    }
}
