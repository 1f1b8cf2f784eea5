using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 端点的消息仓管
    /// </summary>
    internal interface IEndpointMessageHub
    {
        void Subscribe(string topic, ExecuteInfo responseInfo);
        void RemoveSubscribe(string topic, ResponseCondition condition);
        IEnumerable<ExecuteInfo> LookupExecuteInfos(string topic);
        IEnumerable<ExecuteInfo> LookupExecuteInfos(ExecuteTriggerType triggerType);
        void PushRequest(Guid id);
        void PullRequest(Guid id);
        void TriggerResponse(Guid id, IMessage message);
        Task<IMessage> GetRequestTask(Guid id);
    }
}
