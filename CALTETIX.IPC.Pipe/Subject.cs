using CALTETIX.IPC.Pipe.Modules.ApplicationLayer;
using CALTETIX.IPC.Pipe.Modules.NetworkLayer;
using CALTETIX.IPC.Pipe.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALTETIX.IPC.Pipe
{
    /// <summary>
    /// 进程间通信的入口：中心与端点的初始化、发布订阅、请求响应
    /// </summary>
    public static class Subject
    {
        private static NamedPipeTransport _CenterTransfer;
        private static CenterMessageHub _CenterMessageHub;
        private static List<ApplicationBase> _CenterApplications;

        private static NamedPipeTransport _EndpointTransfer;
        private static EndpointMessageHub _EndpointMessageHub;
        private static List<ApplicationBase> _EndpointApplications;
        private static Ennpoint_E2E_Publish _Publish;
        private static Ennpoint_E2E_Request _Request;
        private static Ennpoint_E2E_Subscribe _Subscribe;
        private static LookupTopic_Request _LookupTopic;
        private static RegistResponse_Request _RegistResponse;

        /// <summary>
        /// 初始化中心，在指定的管道名上监听
        /// </summary>
        /// <param name="centerName">中心管道名</param>
        public static void InitIPCCenter(string centerName)
        {
            _CenterTransfer = new NamedPipeTransport(centerName, centerName, true);
            _CenterMessageHub = new CenterMessageHub();
            _CenterApplications = new List<ApplicationBase>
            {
                new Center_E2E_Publish(_CenterMessageHub, _CenterTransfer),
                new Center_E2E_Request(_CenterMessageHub, _CenterTransfer),
                new Center_E2E_Response(_CenterMessageHub, _CenterTransfer),
                new Center_E2E_Subscribe(_CenterMessageHub, _CenterTransfer),
                new RegistResponse_Response(_CenterMessageHub, _CenterTransfer),
                new LookupTopic_Response(_CenterMessageHub, _CenterTransfer),
                new EndpointStateRefresh_Broadcast_Receiver(_CenterMessageHub, _CenterTransfer),
            };
        }

        /// <summary>
        /// 初始化端点，在唯一的管道名上监听，连接到指定的中心
        /// </summary>
        /// <param name="centerName">中心管道名</param>
        public static void InitIPCEndpoint(string centerName)
        {
            _EndpointTransfer = new NamedPipeTransport($"IPCEndpoint_{Guid.NewGuid():N}", centerName, false);
            _EndpointMessageHub = new EndpointMessageHub();
            _Publish = new Ennpoint_E2E_Publish(_EndpointTransfer);
            _Request = new Ennpoint_E2E_Request(_EndpointMessageHub, _EndpointTransfer);
            _Subscribe = new Ennpoint_E2E_Subscribe(_EndpointMessageHub, _EndpointTransfer);
            _LookupTopic = new LookupTopic_Request(_EndpointMessageHub, _EndpointTransfer);
            _RegistResponse = new RegistResponse_Request(_EndpointMessageHub, _EndpointTransfer);
            _EndpointApplications = new List<ApplicationBase>
            {
                _Publish,
                _Request,
                new Ennpoint_E2E_Response(_EndpointMessageHub, _EndpointTransfer),
                _Subscribe,
                _LookupTopic,
                _RegistResponse,
                new EndpointStateRefresh_Broadcast(_EndpointTransfer),
            };
        }

        /// <summary>
        /// 释放端点，通知中心本端点离线
        /// </summary>
        public static void DisposeIPCEndpoint()
        {
            _EndpointApplications?.ForEach(a => a.Dispose());
            _EndpointApplications = null;
            _EndpointTransfer?.Dispose();
            _EndpointMessageHub?.Dispose();
        }

        /// <summary>
        /// 释放中心
        /// </summary>
        public static void DisposeIPCCenter()
        {
            _CenterApplications?.ForEach(a => a.Dispose());
            _CenterApplications = null;
            _CenterTransfer?.Dispose();
            _CenterMessageHub?.Dispose();
        }

        /// <summary>
        /// 发布主题消息
        /// </summary>
        public static void Publish<T>(string topic, T data)
        {
            _Publish.Send(new Publish
            {
                Topic = topic,
                Content = ObjectSerializerUtil.ObjectToBytes(data),
            });
        }

        /// <summary>
        /// 订阅主题（方法的目标对象以弱引用保存）
        /// </summary>
        public static void Subscribe<T>(string topic, Action<T> action)
        {
            _Subscribe.Subscribe(new Subscribe { Topic = topic }, action);
        }

        /// <summary>
        /// 注册主题的回复（方法的目标对象以弱引用保存），返回中心的注册结果；被拒绝时取消本地注册
        /// </summary>
        public static async Task<RegistResponseResultType> RegistReply<TRequest, TResponse>(string topic, Func<IPCRequest<TRequest>, TResponse> func, ResponseCondition condition = ResponseCondition.None)
        {
            _RegistResponse.RegistReply<IPCRequest<TRequest>, TRequest, TResponse>(topic, condition, func);
            var result = await _RegistResponse.RequestAsync(new RegistResponseContent
            {
                Topic = topic,
                Condition = condition,
            });
            if (result.Result == RegistResponseResultType.DoubleRegist)
                RemoveRegistedReply(topic, condition);
            return result.Result;
        }

        /// <summary>
        /// 取消本地的回复注册
        /// </summary>
        public static void RemoveRegistedReply(string topic, ResponseCondition condition = ResponseCondition.None)
        {
            _RegistResponse.RemoveRegistedReply(topic, condition);
        }

        /// <summary>
        /// 请求并等待响应
        /// </summary>
        public static async Task<IPCResponse<TResponse>> RequestAsync<TRequest, TResponse>(string topic, TRequest request, RequestCondition condition = RequestCondition.None)
        {
            var response = await _Request.RequestAsync(new Request
            {
                Topic = topic,
                Content = ObjectSerializerUtil.ObjectToBytes(request),
                Condition = condition,
            });
            return new IPCResponse<TResponse>
            {
                Content = ObjectSerializerUtil.BytesToObject<TResponse>(response.Content),
                RequestResult = response.Result,
                ResultMessage = response.ResultMessage,
                Sender = response.Sender,
            };
        }

        /// <summary>
        /// 查找名称包含指定文字的已注册回复与已订阅主题
        /// </summary>
        public static async Task<IEnumerable<string>> LookupTopic(string topic)
        {
            var result = await _LookupTopic.RequestAsync(new LookupTopicContent { Topic = topic });
            return result.Topics;
        }
    }
}
