using Newtonsoft.Json;
using CALTETIX.IPC.Pipe.Logs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CALTETIX.IPC.Pipe.Modules.ApplicationLayer
{
    /// <summary>
    /// 端点管理对象，具备线程特性
    /// </summary>
    internal class CenterMessageHub : ICenterMessageHub
    {
        private class EndpointInfo
        {
            public ISender EndpointState { get; set; }
            public List<Guid> Requests { get; set; } = new List<Guid>();
            public HashSet<RegistResponseContent> Responses { get; set; } = new HashSet<RegistResponseContent>();
            public HashSet<string> Subjects { get; set; } = new HashSet<string>();
        }


        private ReaderWriterLockSlim _Lock;
        private Dictionary<string, EndpointInfo> _Endpoints;


        public CenterMessageHub()
        {
            _Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            _Endpoints = new Dictionary<string, EndpointInfo>();
        }


        /// <summary>
        /// 添加或者更新终结点状态
        /// </summary>
        /// <param name="address"></param>
        /// <param name="endpointState"></param>
        public void AddOrUpdateEndpointState(string address, ISender endpointState)
        {
            _Lock.EnterWriteLock();
            try
            {
                if (_Endpoints.ContainsKey(address))
                {
                    _Endpoints[address].EndpointState = endpointState;
                }
                else
                {
                    EndpointInfo endpointInfo = new EndpointInfo()
                    {
                        EndpointState = endpointState,
                    };
                    _Endpoints.Add(address, endpointInfo);
                }
            }
            finally
            {
                _Lock.ExitWriteLock();
            }
        }

        public void TryRemoveOfflineEndpoint()
        {
            _Lock.EnterWriteLock();
            try
            {
                _Endpoints.Keys.ToList().ForEach(a =>
                {
                    if (!Utils.PipeUtil.PipeIsExist(a))
                    {
                        _Endpoints.Remove(a);
                        Logger.Log(LogLevel.Info, $"Remove {a}");
                    }
                    else
                    {
                        Logger.Log(LogLevel.Info, $"Retain {a}");
                    }
                });
            }
            finally
            {
                _Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 移除端点
        /// </summary>
        /// <param name="address"></param>
        public void RemoveEndpoint(string address)
        {
            _Lock.EnterWriteLock();
            try
            {
                if (_Endpoints.ContainsKey(address))
                {
                    _Endpoints.Remove(address);
                }
            }
            finally
            {
                _Lock.ExitWriteLock();
            }
        }

        public IEnumerable<string> GetResponseAddressAry(string topic, RequestCondition condition, ISender sender)
        {
            _Lock.EnterReadLock();
            try
            {
                return _Endpoints
                    .Where(ed => ed.Value.Responses.Any(t => t.Topic == topic))
                    .Where(ed =>
                    {
                        if (condition.HasFlag(RequestCondition.ActiveSession) && !ed.Value.EndpointState.IsActive)
                            return false;
                        if (condition.HasFlag(RequestCondition.SameSession) && ed.Value.EndpointState.SessionID != sender.SessionID)
                            return false;
                        if (condition.HasFlag(RequestCondition.SameProcessName) && ed.Value.EndpointState.ProcessName != sender.ProcessName)
                            return false;
                        return true;
                    })
                    .Select(ts => ts.Key)
                    .ToList();
            }
            finally
            {
                _Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 用于记录客户端对主题进行了订阅
        /// </summary>
        /// <param name="address"></param>
        /// <param name="topic"></param>
        public void RecordSubjects(string address, string topic)
        {
            _Lock.EnterWriteLock();
            try
            {
                if (!_Endpoints.ContainsKey(address))
                    return;
                HashSet<string> subjects = _Endpoints[address].Subjects;
                if (!subjects.Contains(topic))
                    subjects.Add(topic);
            }
            finally
            {
                _Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 获取对该Topic进行订阅的所有端点
        /// </summary>
        /// <param name="topic"></param>
        /// <returns></returns>
        public IEnumerable<string> GetSubjectAddressAry(string topic)
        {
            _Lock.EnterReadLock();
            try
            {
                return _Endpoints
                    .Where(ep => ep.Value.Subjects.Any(t => t == topic))
                    .Select(ts => ts.Key)
                    .ToList();
            }
            finally
            {
                _Lock.ExitReadLock();
            }
        }

        public void PushRequest(string address, Guid guid)
        {
            _Lock.EnterWriteLock();
            try
            {
                if (!_Endpoints.ContainsKey(address))
                    return;
                _Endpoints[address].Requests.Add(guid);
            }
            finally
            {
                _Lock.ExitWriteLock();
            }
        }

        public string PullRequest(Guid guid)
        {
            _Lock.EnterWriteLock();
            try
            {
                var kp = _Endpoints
                    .Where(ep => ep.Value.Requests.Any(g => g == guid))
                    .FirstOrDefault();
                string address = kp.Key;
                EndpointInfo endpointInfo = kp.Value;
                if (endpointInfo == null)
                {
                    return null;
                }
                endpointInfo.Requests.Remove(guid);
                return address;
            }
            finally
            {
                _Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 判断注册的Response是否有冲突
        /// </summary>
        /// <param name="senderName"></param>
        /// <param name="content"></param>
        /// <returns>true:校验没有问题，false:校验出现问题</returns>
        public (bool IsExecution, string Reason) TryAddResponse(string senderName, RegistResponseContent content)
        {
            bool isExecution = true;
            string reason = string.Empty;
            _Lock.EnterWriteLock();
            try
            {
                string topic = content.Topic;
                ResponseCondition condition = content.Condition;
                //校验
                var kp = _Endpoints
                    .Where(epPair => epPair.Value.Responses.Any(c => condition.Equals(ResponseCondition.None) && c.Topic == content.Topic))
                    .FirstOrDefault();
                if (kp.Value == null)
                {
                    if (_Endpoints.TryGetValue(senderName, out EndpointInfo endpointInfo))
                    {
                        endpointInfo.Responses.Add(content);
                    }
                }
                else
                {
                    isExecution = false;
                    reason = $"该Topic已经被注册,Endpoint:{kp.Key},Topic:{topic},Condition:{condition}";
                }
                return (isExecution, reason);
            }
            finally
            {
                _Lock.ExitWriteLock();
            }
        }

        public IEnumerable<string> LookupTopics(string topic)
        {
            _Lock.EnterReadLock();
            try
            {
                return _Endpoints.Values
                    .SelectMany(ep =>
                        {
                            var responses = ep.Responses
                            .Where(c => c.Topic.Contains(topic))
                            .Select(c => c.Topic);
                            var subjects = ep.Subjects
                                .Where(t => t.Contains(topic));
                            return responses.Union(subjects);
                        }
                    )
                    .Distinct()
                    .ToList();
            }
            finally
            {
                _Lock.ExitReadLock();
            }
        }

        public void Dispose()
        {
            _Lock.Dispose();
        }
    }
}
