using Vim25Api;

public sealed class DeploySpec
{
	public ManagedObjectReference Folder;

	public string Datastore;

	public string DatastoreName;

	public ManagedObjectReference ResourcePool;

	public string HostName;

	public string DestinationPath;

	public DeploySpec()
	{
		Folder = new ManagedObjectReference();
		Datastore = string.Empty;
		DatastoreName = string.Empty;
		ResourcePool = new ManagedObjectReference();
		HostName = string.Empty;
		DestinationPath = string.Empty;
	}
}
