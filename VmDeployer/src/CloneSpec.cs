using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.VisualBasic;
using Vim25Api;

/// <summary>
/// The backup of one VM into a dated folder below the location, keeping the newest count backups.
/// </summary>
public sealed class CloneSpec
{
	private const string SnapshotName = "Backup";

	/// <summary>Power the VM off before the copy.</summary>
	public bool PowerOffFirst;

	/// <summary>Copy from a snapshot taken for the backup and removed after it.</summary>
	public bool UseSnapshot;

	/// <summary>Power the VM on after the copy.</summary>
	public bool PowerOnAfter;

	/// <summary>The snapshot includes the memory.</summary>
	public bool SnapshotMemory;

	/// <summary>The snapshot quiesces the guest.</summary>
	public bool Quiesce;

	private string name;

	private string location;

	private List<string> disks;

	private int count;

	private string folder = string.Empty;

	public CloneSpec(string name, string location, List<string> disks, int count)
	{
		this.name = name;
		this.location = location;
		this.disks = disks;
		this.count = count;
	}

	public void Backup()
	{
		ManagedObjectReference reference = Deployer.Context.PropertyService.FindObjectByProperty(null, "VirtualMachine", name);
		if (reference == null)
		{
			throw new ValidationException(name);
		}
		VirtualMachine vm = new VirtualMachine(name, reference);
		vm.LoadSnapshots();
		// The configuration files come from the extended layout from API 4 on, as the disks do.
		List<string> files = new List<string>(Conversion.Val(Deployer.Context.Connection.GetServiceContent().about.apiVersion[0]) >= 4 ? vm.GetVmFileNames() : vm.GetSnapshotFileNames());
		files.AddRange(vm.GetDiskFiles(disks));
		if (PowerOffFirst)
		{
			vm.PowerOffGracefully();
		}
		if (UseSnapshot)
		{
			// A snapshot left by a failed backup is removed before the new one is taken.
			vm.SelectSnapshot(SnapshotName);
			vm.AddSnapshot(SnapshotName, string.Empty, SnapshotMemory, Quiesce);
		}
		folder = Path.Combine(location, name, DateTime.Now.ToString("yyyyMMdd-HHmmss"));
		Directory.CreateDirectory(folder);
		string datacenter = HostResolver.Resolve(reference);
		using (WebClient client = new WebClient())
		{
			client.Credentials = new NetworkCredential(Deployer.Context.Connection.UserName, Deployer.Context.Connection.Password);
			foreach (string file in files)
			{
				string datastore = file.Substring(file.IndexOf(LookupStrings.Get(-865959156)) + 1, file.IndexOf(LookupStrings.Get(-865959164)) - 1);
				string path = file.Substring(file.IndexOf(LookupStrings.Get(-865959164)) + 2);
				client.DownloadFile(FileOps.DatastoreUrl(path, datacenter, datastore), Path.Combine(folder, file.Substring(file.LastIndexOf(LookupStrings.Get(-865959707)) + 1)));
			}
		}
		if (UseSnapshot)
		{
			vm.RemoveLastSnapshot();
		}
		if (PowerOnAfter)
		{
			vm.PowerOn();
		}
		string[] backups = Directory.GetDirectories(Path.Combine(location, name));
		Array.Sort(backups);
		for (int i = 0; i < backups.Length - count; i++)
		{
			Directory.Delete(backups[i], true);
		}
	}

	/// <summary>
	/// The folder that holds the backup.
	/// </summary>
	public string GetFolder()
	{
		return folder;
	}
}
