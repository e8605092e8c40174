using Vim25Api;

/// <summary>
/// The connection to the host: Url, UserName and Password are set before Connect() logs in.
/// </summary>
public sealed class TaskStatus
{
	public enum ConnectionState
	{
		Disconnected,
		Connected
	}

	public string Url = string.Empty;

	public string UserName = string.Empty;

	public string Password = string.Empty;

	private VimService service;

	private ServiceContent content;

	private ConnectionState state = ConnectionState.Disconnected;

	/// <summary>
	/// The service content must come first, since it supplies the session manager that Login needs.
	/// </summary>
	public void Connect()
	{
		service = new VimService();
		service.Url = Url;
		ManagedObjectReference serviceInstance = new ManagedObjectReference();
		serviceInstance.type = "ServiceInstance";
		serviceInstance.Value = "ServiceInstance";
		content = service.RetrieveServiceContent(serviceInstance);
		service.Login(content.sessionManager, UserName, Password, null);
		// Set only after Login succeeds, so a failed Connect leaves the state Disconnected.
		state = ConnectionState.Connected;
	}

	public void Disconnect()
	{
		// Cleared before Logout, so a throwing logout still leaves the state Disconnected and the
		// heartbeat stops reading.
		state = ConnectionState.Disconnected;
		service.Logout(content.sessionManager);
	}

	public ConnectionState GetState()
	{
		return state;
	}

	public VimService GetService()
	{
		return service;
	}

	public ServiceContent GetServiceContent()
	{
		return content;
	}

	public ManagedObjectReference GetRootFolder()
	{
		return content.rootFolder;
	}
}
