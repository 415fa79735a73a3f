// Stand-in for the maker's ExnIPC library (WCF contracts and addresses of the inter-process service): plain replacement, written from src/'s callers. There is no server here: Mono lacks the duplex named-pipe channel.
using System.ServiceModel;

namespace ExnIPC
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IExnCallBackService))]
    public interface IExnService
    {
        [OperationContract(IsOneWay = true)]
        void Connect();

        [OperationContract(IsOneWay = true)]
        void SendMessage(int msgId, string message);
    }

    public interface IExnCallBackService
    {
        [OperationContract(IsOneWay = true)]
        void SendCallbackMessage(int msgId, string message);
    }

    /// <summary>
    /// The service's address on this machine (settings the caller may change).
    /// </summary>
    public static class ExnIPCUtil
    {
        public static string ExnServiceBaseAddress { get; set; } = "net.pipe://localhost/ExnService";
        public static string ExnServiceEndPointAddress { get; set; } = "ExnServicePipe";
    }
}
