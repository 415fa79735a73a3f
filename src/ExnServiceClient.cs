/*
 * Connects to the Exn service over a duplex WCF named-pipe channel and routes the service's
 * callbacks to the main frame's message handler. The private constructor builds the channel and
 * calls Connect, so any failure there surfaces in CreateExnServiceClient, which shows the error
 * unless Debug is set and returns null.
 */
namespace valleNia
{
	using System;
	using System.ServiceModel;
	using ExnIPC;
	using ILVSLib;

	public class ExnServiceCallBack : IExnCallBackService
	{
		public void SendCallbackMessage(int msgId, string message)
		{
			ilLIB.MainFrmIntfc.HandleClientMessage(msgId, message);
		}
	}

	public class ExnServiceClient
	{
		public static bool Debug = false;
		public static ExnServiceClient CreateExnServiceClient()
		{
			try
			{
				return new ExnServiceClient();
			}
			catch (Exception ex)
			{
				if (!Debug)
					ilLIB.MsgBox("CreateExnServiceClient error : " + ex.Message);
			}
			return null;
		}

		private ExnServiceClient()
		{
			ExnServiceCallBack cbServ = new ExnServiceCallBack();

			InstanceContext context = new InstanceContext(cbServ);

			DuplexChannelFactory<IExnService> pipeFactory =
						  new DuplexChannelFactory<IExnService>(
							 context,
							 new NetNamedPipeBinding(),
							 new EndpointAddress(ExnIPCUtil.ExnServiceBaseAddress + "/" + ExnIPCUtil.ExnServiceEndPointAddress));

			ExnService = pipeFactory.CreateChannel();
			ExnService.Connect();
		}

		public IExnService ExnService { get; set; }
	}
} 
