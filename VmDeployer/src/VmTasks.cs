using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;
using Vim25Api;

/// <summary>
/// The listings that a caller reads from the result files to build the other operations'
/// arguments.
/// </summary>
public sealed class VmTasks
{
	/// <summary>
	/// The VMs, a name a line, into the first result file; their disks, "vm;disk" a line with the
	/// disk's first file as the backup's name/value pairs take it, into the second.
	/// </summary>
	public void ListVirtualMachines()
	{
		List<string> names = new List<string>();
		List<string> disks = new List<string>();
		foreach (ArrayList entry in Deployer.Context.PropertyService.ListObjectValues(null, "VirtualMachine"))
		{
			string name = Conversions.ToString(entry[1]);
			names.Add(name);
			VirtualMachineFileLayoutDiskLayout[] layout = (VirtualMachineFileLayoutDiskLayout[])Deployer.Context.PropertyService.GetPropertyValue((ManagedObjectReference)entry[0], LookupStrings.Get(-865953064));
			foreach (VirtualMachineFileLayoutDiskLayout disk in layout ?? new VirtualMachineFileLayoutDiskLayout[0])
			{
				disks.Add(name + ";" + disk.diskFile[0]);
			}
		}
		File.WriteAllLines(AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865958614), names);
		File.WriteAllLines(AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865959140), disks);
	}

	/// <summary>
	/// For each datacenter, its hosts ("host;host id") and its datastores ("datastore;datacenter id"),
	/// as the import takes them, into the third result file.
	/// </summary>
	public void ListHostsAndDatastores()
	{
		List<string> lines = new List<string>();
		foreach (ArrayList datacenter in Deployer.Context.PropertyService.ListObjectValues(null, LookupStrings.Get(-865959210)))
		{
			ManagedObjectReference reference = (ManagedObjectReference)datacenter[0];
			foreach (ArrayList host in Deployer.Context.PropertyService.ListObjectValues(reference, LookupStrings.Get(-865958794)))
			{
				lines.Add(Conversions.ToString(host[1]) + ";" + ((ManagedObjectReference)host[0]).Value);
			}
			foreach (ArrayList datastore in Deployer.Context.PropertyService.ListObjectValues(reference, "Datastore"))
			{
				lines.Add(Conversions.ToString(datastore[1]) + ";" + reference.Value);
			}
		}
		File.WriteAllLines(AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865955984), lines);
	}
}
