using System;

namespace CALTETIX.IPC.Pipe.Exceptions
{
    /// <summary>
    /// 共通通信初期処理時に返却される登録応答時にエラーが発生した場合の例外を表現するクラス
    /// </summary>
    [Serializable]
    public class IPCRegistResponseException : Exception
    {
        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IPCRegistResponseException()
        {
        }
        #endregion

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        public IPCRegistResponseException(string message) : base(message)
        {
        }
        #endregion

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="innerException">内部例外</param>
        public IPCRegistResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
        #endregion
    }
}
