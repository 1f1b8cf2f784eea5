using CALTETIX.IPC.Pipe.Exceptions;
using CALTETIX.IPC.Pipe.Logs;
using CALTETIX.IPC.Pipe.Modules.TransferLayer;
using CALTETIX.IPC.Pipe.Utils;
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace CALTETIX.IPC.Pipe.Modules.NetworkLayer
{
    /// <summary>
    /// 命名管道传输：在本地地址上监听，每个数据包一次连接，字节模式下按帧收发
    /// </summary>
    internal class NamedPipeTransport : IIPCTransfer
    {
        private const int CONNECT_TIMEOUT = 1000;

        private readonly string _LocalAddress;
        private readonly string _CenterAddress;
        private readonly bool _Sequential;
        private readonly CancellationTokenSource _CTS = new CancellationTokenSource();
        private readonly object _DispatchLock = new object();
        private Task _DispatchChain = Task.CompletedTask;
        private int _CenterOnline;
        private NamedPipeServerStream _Server;

        public event Action<IIPCPackageHead, IIPCEnvelopeHead, byte[]> Received;

        public event Action<string> GatewayBackOnLineEvent;

        /// <summary>
        /// 命名管道传输构造函数
        /// </summary>
        /// <param name="localAddress">本地监听的管道名</param>
        /// <param name="centerAddress">中心的管道名</param>
        /// <param name="sequential">按到达顺序逐个处理（中心），否则并行处理（端点）</param>
        public NamedPipeTransport(string localAddress, string centerAddress, bool sequential)
        {
            _LocalAddress = localAddress;
            _CenterAddress = centerAddress;
            _Sequential = sequential;
            Task.Run(ListenAsync);
        }

        private async Task ListenAsync()
        {
            CancellationToken token = _CTS.Token;
            while (!token.IsCancellationRequested)
            {
                NamedPipeServerStream connected = null;
                try
                {
                    _Server = _Server ?? CreateServer();
                    await _Server.WaitForConnectionAsync(token);
                    connected = _Server;
                    //先建立下一个实例再读取，使管道一直处于监听状态，未读取的连接不会丢失
                    _Server = null;
                    _Server = CreateServer();
                    IPCPackage package = ObjectSerializerUtil.BytesToObject<IPCPackage>(PipeUtil.ReadFrame(connected));
                    if (package == null)
                        continue;
                    if (_Sequential)
                    {
                        lock (_DispatchLock)
                        {
                            _DispatchChain = _DispatchChain.ContinueWith(t => Dispatch(package), TaskScheduler.Default);
                        }
                    }
                    else
                    {
                        _ = Task.Run(() => Dispatch(package));
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.Error, $"Pipe receive error,Address:{_LocalAddress},Reason:{ex.Message}");
                    if (connected == null)
                    {
                        _Server?.Dispose();
                        _Server = null;
                    }
                }
                finally
                {
                    connected?.Dispose();
                }
            }
            _Server?.Dispose();
        }

        private NamedPipeServerStream CreateServer()
        {
            return new NamedPipeServerStream(_LocalAddress, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// 交给类名与传输类型相同的应用，应用的异常不影响接收
        /// </summary>
        private void Dispatch(IPCPackage package)
        {
            var handlers = Received?.GetInvocationList() ?? Array.Empty<Delegate>();
            foreach (Action<IIPCPackageHead, IIPCEnvelopeHead, byte[]> handler in handlers)
            {
                if (handler.Target?.GetType().Name != package.TransferType.ToString())
                    continue;
                try
                {
                    handler(package, package, package.Data);
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.Error, $"Envelope handle error,TransferType:{package.TransferType},Reason:{ex.Message}");
                }
            }
        }

        public void Send(TransferType transferType, byte[] data)
        {
            try
            {
                Send(_CenterAddress, transferType, data);
            }
            catch (IPCChannelException)
            {
                Interlocked.Exchange(ref _CenterOnline, 0);
                throw;
            }
            if (Interlocked.Exchange(ref _CenterOnline, 1) == 0)
            {
                Logger.Log(LogLevel.Info, $"Gateway back online,Address:{_CenterAddress}");
                GatewayBackOnLineEvent?.Invoke(_CenterAddress);
            }
        }

        public void Send(string address, TransferType transferType, byte[] data)
        {
            var package = new IPCPackage
            {
                SourceIPCAddress = _LocalAddress,
                TransferType = transferType,
                Data = data,
            };
            try
            {
                using (var client = new NamedPipeClientStream(".", address, PipeDirection.Out))
                {
                    client.Connect(CONNECT_TIMEOUT);
                    PipeUtil.WriteFrame(client, ObjectSerializerUtil.ObjectToBytes(package));
                }
            }
            catch (Exception ex)
            {
                throw new IPCChannelException($"Send to {address} failed,TransferType:{transferType},Reason:{ex.Message}", ex);
            }
        }

        public void Dispose()
        {
            _CTS.Cancel();
            _Server?.Dispose();
        }
    }
}
