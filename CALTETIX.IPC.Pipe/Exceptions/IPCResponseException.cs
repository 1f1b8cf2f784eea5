using System;

namespace CALTETIX.IPC.Pipe.Exceptions
{
    /// <summary>
    /// 共通通信の要求応答時にエラーが発生した場合の例外を表現するクラス
    /// </summary>
    [Serializable]
    public class IPCResponseException : Exception
    {
        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IPCResponseException()
        {
        }
        #endregion

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        public IPCResponseException(string message) : base(message)
        {
        }
        #endregion

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="innerException">内部例外</param>
        public IPCResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
        #endregion
    }
}
