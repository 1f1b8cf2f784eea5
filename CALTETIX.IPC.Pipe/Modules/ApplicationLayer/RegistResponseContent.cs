using System;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 注册响应申请
    /// </summary>
    [Serializable]
    internal class RegistResponseContent : Message
    {
        /// <summary>
        /// 注册主题
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// 响应条件
        /// </summary>
        public ResponseCondition Condition { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            else if (!(obj is RegistResponseContent))
                return false;
            var other = (RegistResponseContent)obj;
            if (!Topic.Equals(other.Topic))
                return false;
            return Condition.Equals(other.Condition);
        }

        public override int GetHashCode()
        {
            return $"{Topic}{Condition}".GetHashCode();
        }
    }
}
