using CALTETIX.IPC.Pipe.Helpers;
using CALTETIX.IPC.Pipe.Utils;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    internal class ExecuteInfo
    {
        /// <summary>
        /// 主题
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// 触发类型
        /// </summary>
        public ExecuteTriggerType TriggerType { get; set; }

        /// <summary>
        /// 触发条件
        /// </summary>
        public ResponseCondition Condition { get; set; }

        /// <summary>
        /// 执行方法
        /// </summary>
        public IExecuteWithObject ExecuteWithObject { get; set; }

        /// <summary>
        /// 生成订阅方法参数
        /// </summary>
        /// <param name="content"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        public virtual object Build(byte[] content, ISender sender)
        {
            return null;
        }
    }

    internal class RequestBuilder<T> : ExecuteInfo
    {
        /// <summary>
        /// 生成请求方法参数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        public override object Build(byte[] data, ISender sender)
        {
            var content = ObjectSerializerUtil.BytesToObject<T>(data);
            var request = new IPCRequest<T>();
            request.Content = content;
            request.Sender = sender;
            if (content is IWithSender)
                (content as IWithSender).Sender = sender;
            return request;
        }
    }

    internal class PublishBuilder<T> : ExecuteInfo
    {
        /// <summary>
        /// 生成订阅方法参数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        public override object Build(byte[] data, ISender sender)
        {
            var content = ObjectSerializerUtil.BytesToObject<T>(data);
            if (content is IWithSender)
                (content as IWithSender).Sender = sender;
            return content;
        }
    }
}
