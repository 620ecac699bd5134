using ZALNORO.Client.Core.Cmd.Managed;

namespace WPF.Common
{
	/// <summary>
	/// The host callbacks that a view model method can handle through ZalnoroComponentAttribute.
	/// </summary>
	public enum ZalnoroComponentMethod
	{
		OnData,
		OnClear,
		OnRequest,
		OnLoadArgs,
		OnLoadFormat,
		OnSaveControlArgs,
		OnSaveFormat,
		OnClose,
		OnWindowsMsg,
		Synchronisation
	}

	/// <summary>
	/// Sends a request SDO through the hosting component; bVirtual picks the virtual request path.
	/// Returns the request id, or -1 when there is no host.
	/// </summary>
	public delegate int RequestDataSdoHandler(SDO sdo, bool bVirtual);

	/// <summary>
	/// Sends a command message SDO through the hosting component and takes its response.
	/// </summary>
	public delegate bool CmdMessageHandler(SDO sdoReq, SDO sdoResp);

	/// <summary>
	/// A view model that sends requests through the component hosting it.
	/// </summary>
	public interface IComponentRequestSdo
	{
		event RequestDataSdoHandler RequestDataSdo;
	}

	/// <summary>
	/// A view model that sends command messages through the component hosting it.
	/// </summary>
	public interface ICmdMessage
	{
		event CmdMessageHandler CmdMessage;
	}

	/// <summary>
	/// A view model told once, after its injectable properties are set.
	/// </summary>
	public interface IInjectEvents
	{
		void PostInjection();
	}
}
