using CALTETIX.IPC.Pipe.Helpers;
using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 消息仓管
    /// </summary>
    internal class EndpointMessageHub : IEndpointMessageHub, IDisposable
    {
        /// <summary>
        /// 订阅线程锁
        /// </summary>
        private ReaderWriterLockSlim _Lock_Subjects = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// 请求线程锁
        /// </summary>
        private ReaderWriterLockSlim _Lock_Requests = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        
        /// <summary>
        /// 订阅/注册集合
        /// </summary>
        private IDictionary<string, IList<ExecuteInfo>> _Subjects = new Dictionary<string, IList<ExecuteInfo>>();

        /// <summary>
        /// 请求结果集合
        /// </summary>
        private IDictionary<Guid, TaskCompletionSource<IMessage>> _Requests = new Dictionary<Guid, TaskCompletionSource<IMessage>>();

        /// <summary>
        /// 安全订阅/注册回复方法
        /// </summary>
        /// <param name="topic">主题</param>
        /// <param name="responseInfo">回复方法</param>
        public void Subscribe(string topic, ExecuteInfo responseInfo)
        {
            _Lock_Subjects.EnterWriteLock();
            try
            {
                if (!_Subjects.TryGetValue(topic, out var responses))
                {
                    responses = new List<ExecuteInfo>();
                    _Subjects.Add(topic, responses);
                }
                responseInfo.Topic = topic;
                responses.Add(responseInfo);
                responses.Where(a => a.ExecuteWithObject?.IsAlive == false).ToList().ForEach(a => responses.Remove(a));
            }
            finally
            {
                _Lock_Subjects.ExitWriteLock();
            }
        }

        /// <summary>
        /// 安全删除订阅/注册回复方法
        /// </summary>
        /// <param name="topic">主题</param>
        /// <param name="condition">触发条件</param>
        public void RemoveSubscribe(string topic, ResponseCondition condition)
        {
            _Lock_Subjects.EnterWriteLock();
            try
            {
                _Subjects.Values.SelectMany(es => es.Where(e => e.Topic == topic && e.Condition == condition)).
                    ToList().ForEach(e =>
                {
                    if (_Subjects.TryGetValue(e.Topic, out var es))
                        es.Remove(e);
                });
            }
            finally
            {
                _Lock_Subjects.ExitWriteLock();
            }
        }

        /// <summary>
        /// 根据主题查找订阅/注册回复方法
        /// </summary>
        /// <param name="topic">主题</param>
        /// <returns>订阅/注册回复方法集合</returns>
        public IEnumerable<ExecuteInfo> LookupExecuteInfos(string topic)
        {
            _Lock_Subjects.EnterReadLock();
            try
            {
                if (_Subjects.TryGetValue(topic, out var topicExecutes))
                    return topicExecutes;
                return new List<ExecuteInfo>();
            }
            finally
            {
                _Lock_Subjects.ExitReadLock();
            }
        }

        /// <summary>
        /// 根据触发类型查找订阅/注册回复方法
        /// </summary>
        /// <param name="triggerType">触发类型</param>
        /// <returns>订阅/注册回复方法集合</returns>
        public IEnumerable<ExecuteInfo> LookupExecuteInfos(ExecuteTriggerType triggerType)
        {
            _Lock_Subjects.EnterReadLock();
            try
            {
                return _Subjects.Values.SelectMany(es => es.Where(e => e.TriggerType == triggerType));
            }
            finally
            {
                _Lock_Subjects.ExitReadLock();
            }
        }

        /// <summary>
        /// 安全添加请求方法
        /// </summary>
        /// <param name="id">请求ID</param>
        public void PushRequest(Guid id)
        {
            _Lock_Requests.EnterWriteLock();
            try
            {
                var tcs = new TaskCompletionSource<IMessage>();
                if (!_Requests.ContainsKey(id))
                    _Requests.Add(id, tcs);
            }
            finally
            {
                _Lock_Requests.ExitWriteLock();
            }
        }

        /// <summary>
        /// 安全删除请求方法
        /// </summary>
        /// <param name="id">请求ID</param>
        public void PullRequest(Guid id)
        {
            _Lock_Requests.EnterWriteLock();
            try
            {
                if (_Requests.ContainsKey(id))
                    _Requests.Remove(id);
            }
            finally
            {
                _Lock_Requests.ExitWriteLock();
            }
        }

        /// <summary>
        /// 安全触发响应方法
        /// </summary>
        /// <param name="id">请求ID</param>
        /// <param name="message">响应消息</param>
        public void TriggerResponse(Guid id, IMessage message)
        {
            _Lock_Requests.EnterReadLock();
            try
            {
                if (_Requests.TryGetValue(id, out var tcs))
                    Task.Run(() => tcs.SetResult(message));
            }
            finally
            {
                _Lock_Requests.ExitReadLock();
            }
        }

        /// <summary>
        /// 安全获取响应任务方法
        /// </summary>
        /// <param name="id">请求ID</param>
        /// <returns>响应任务</returns>
        public Task<IMessage> GetRequestTask(Guid id)
        {
            _Lock_Requests.EnterReadLock();
            try
            {
                _Requests.TryGetValue(id, out var tcs);
                return tcs.Task;
            }
            finally
            {
                _Lock_Requests.ExitReadLock();
            }
        }
        
        public void Dispose()
        {
            _Lock_Subjects.Dispose();
            _Lock_Requests.Dispose();
        }
    }
}
