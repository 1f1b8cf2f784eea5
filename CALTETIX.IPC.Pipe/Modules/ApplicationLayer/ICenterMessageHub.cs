using System;
using System.Collections.Generic;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 中心的端点管理
    /// </summary>
    internal interface ICenterMessageHub : IDisposable
    {
        void AddOrUpdateEndpointState(string address, ISender endpointState);
        void TryRemoveOfflineEndpoint();
        void RemoveEndpoint(string address);
        IEnumerable<string> GetResponseAddressAry(string topic, RequestCondition condition, ISender sender);
        void RecordSubjects(string address, string topic);
        IEnumerable<string> GetSubjectAddressAry(string topic);
        void PushRequest(string address, Guid guid);
        string PullRequest(Guid guid);
        (bool IsExecution, string Reason) TryAddResponse(string senderName, RegistResponseContent content);
        IEnumerable<string> LookupTopics(string topic);
    }
}
