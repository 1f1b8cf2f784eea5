using System;

namespace CALTETIX.IPC.Pipe.Exceptions
{
    /// <summary>
    /// パイプ通信のメッセージ送信要求時に発生する例外を表現するクラス
    /// </summary>
    [Serializable]
    public class IPCRequestException : Exception
    {
        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IPCRequestException()
        {
        }
        #endregion

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        public IPCRequestException(string message) : base(message)
        {
        }
        #endregion

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="innerException">内部例外</param>
        public IPCRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
        #endregion
    }
}
