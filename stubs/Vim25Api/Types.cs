// Stand-in for the vSphere web-service client's data types: only the types and members that the
// deployer uses, shaped as the client's are.
using System.Xml.Serialization;

namespace Vim25Api
{
	public class ManagedObjectReference
	{
		public string type;
		public string Value;
	}

	public class AboutInfo
	{
		public string fullName;
		public string version;
		public string apiVersion;
	}

	public class ServiceContent
	{
		public AboutInfo about;
		public ManagedObjectReference rootFolder;
		public ManagedObjectReference propertyCollector;
		public ManagedObjectReference viewManager;
		public ManagedObjectReference fileManager;
		public ManagedObjectReference sessionManager;
	}

	public class SelectionSpec
	{
		public string name;
	}

	public class TraversalSpec : SelectionSpec
	{
		public string type;
		public string path;
		public bool skip;
	}

	public class ObjectSpec
	{
		public ManagedObjectReference obj;
		public bool skip;
		public SelectionSpec[] selectSet;
	}

	public class PropertySpec
	{
		public string type;
		public string[] pathSet;
	}

	public class PropertyFilterSpec
	{
		public ObjectSpec[] objectSet;
		public PropertySpec[] propSet;
	}

	public class DynamicProperty
	{
		public string name;
		public object val;
	}

	public class ObjectContent
	{
		public ManagedObjectReference obj;
		public DynamicProperty[] propSet;
	}

	public class PropertyChange
	{
		public string name;
		public object val;
	}

	public class ObjectUpdate
	{
		public ManagedObjectReference obj;
		public PropertyChange[] changeSet;
	}

	public class PropertyFilterUpdate
	{
		public ManagedObjectReference filter;
		public ObjectUpdate[] objectSet;
	}

	public class UpdateSet
	{
		public string version;
		public PropertyFilterUpdate[] filterSet;
	}

	public enum TaskInfoState
	{
		queued,
		running,
		success,
		error
	}

	public class LocalizedMethodFault
	{
		public string localizedMessage;
	}

	public class VirtualMachineSnapshotTree
	{
		public ManagedObjectReference snapshot;
		public string name;
		public string description;
		public VirtualMachineSnapshotTree[] childSnapshotList;
	}

	public class VirtualMachineSnapshotInfo
	{
		public VirtualMachineSnapshotTree[] rootSnapshotList;
	}

	public class VirtualMachineFileLayoutExFileInfo
	{
		public string name;
		public string type;
	}

	public class VirtualMachineFileLayoutDiskLayout
	{
		public int key;
		public string[] diskFile;
	}

	public class VirtualMachineFileLayoutSnapshotLayout
	{
		public string[] snapshotFile;
	}

	public class VirtualDeviceBackingInfo
	{
	}

	/// <summary>
	/// Only VirtualDisk is declared as a subtype here, so another xsi:type fails to deserialize;
	/// the full client declares every device type.
	/// </summary>
	[XmlInclude(typeof(VirtualDisk))]
	public class VirtualDevice
	{
		public int key;
		public VirtualDeviceBackingInfo backing;
	}

	public class VirtualDisk : VirtualDevice
	{
		public long capacityInKB;
	}
}
