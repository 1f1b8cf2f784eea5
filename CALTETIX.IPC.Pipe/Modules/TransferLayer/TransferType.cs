namespace CALTETIX.IPC.Pipe.Modules.TransferLayer
{
    /// <summary>
    /// 传输类型：成员名即接收该信封的应用类名
    /// </summary>
    internal enum TransferType
    {
        Center_E2E_Publish,
        Center_E2E_Request,
        Center_E2E_Response,
        Center_E2E_Subscribe,
        Ennpoint_E2E_Request,
        Ennpoint_E2E_Response,
        Ennpoint_E2E_Subscribe,
        LookupTopic_Request,
        LookupTopic_Response,
        RegistResponse_Request,
        RegistResponse_Response,
        EndpointStateRefresh_Broadcast_Receiver,
    }
}
