using Vim25Api;

/// <summary>
/// Holds the datastore, datacenter, host and destination folder for one import. Every field starts
/// non-null, so callers can fill in only some of them.
/// </summary>
public sealed class DeploySpec
{
	public ManagedObjectReference Datacenter;

	public string Datastore;

	public string DatastoreName;

	public ManagedObjectReference Host;

	public string HostName;

	public string DestinationPath;

	public DeploySpec()
	{
		Datacenter = new ManagedObjectReference();
		Datastore = string.Empty;
		DatastoreName = string.Empty;
		Host = new ManagedObjectReference();
		HostName = string.Empty;
		DestinationPath = string.Empty;
	}
}
