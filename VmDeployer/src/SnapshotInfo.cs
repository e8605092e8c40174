/*
 * Wraps one virtual machine snapshot as a name, a description and a server reference. It is built
 * either from an existing snapshot tree node or by creating a new snapshot through
 * Deployer.Context.
 */
using System;
using Vim25Api;

public sealed class SnapshotInfo
{
	private string name;

	private string description;

	private ManagedObjectReference snapshot;

	public SnapshotInfo(VirtualMachineSnapshotTree tree)
	{
		name = tree.name;
		description = tree.description;
		snapshot = tree.snapshot;
	}

	public SnapshotInfo(ManagedObjectReference vm, string snapshotName, string snapshotDescription, bool memory, bool quiesce)
	{
		ManagedObjectReference task = Deployer.Context.Connection.GetService().CreateSnapshot_Task(vm, snapshotName, snapshotDescription, memory, quiesce);
		try
		{
			Deployer.Context.PropertyService.WaitForTaskCompletion(task);
		}
		catch (Exception ex)
		{
			// A failed snapshot task becomes ApiFaultException code 16, the same code Remove uses.
			throw new ApiFaultException(16, ex.Message);
		}
		name = snapshotName;
		description = snapshotDescription;
		// The new snapshot's reference is read from the completed task, so it is only available
		// once the wait has succeeded.
		snapshot = (ManagedObjectReference)Deployer.Context.PropertyService.GetPropertyValue(task, LookupStrings.Get(-865953663));
	}

	public string GetName()
	{
		return name;
	}

	public ManagedObjectReference GetSnapshot()
	{
		return snapshot;
	}

	public void Remove()
	{
		ManagedObjectReference task = Deployer.Context.Connection.GetService().RemoveSnapshot_Task(snapshot, false, false, false);
		try
		{
			Deployer.Context.PropertyService.WaitForTaskCompletion(task);
		}
		catch (Exception ex)
		{
			throw new ApiFaultException(16, ex.Message);
		}
	}
}
