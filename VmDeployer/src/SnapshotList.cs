/*
 * Keeps SnapshotInfo objects in an ArrayList, either wrapping existing tree nodes or creating new
 * snapshots. RemoveSnapshot deletes on the server first, so the entry stays in the list if that
 * deletion throws.
 */
using System.Collections;
using Vim25Api;

public sealed class SnapshotList : ArrayList
{
	public SnapshotList()
	{
	}

	public void AddTree(VirtualMachineSnapshotTree tree)
	{
		SnapshotInfo value = new SnapshotInfo(tree);
		Add(value);
	}

	public void AddSnapshot(ManagedObjectReference vm, string name, string description, bool memory, bool quiesce)
	{
		SnapshotInfo value = new SnapshotInfo(vm, name, description, memory, quiesce);
		Add(value);
	}

	public void RemoveSnapshot(SnapshotInfo snapshot)
	{
		snapshot.Remove();
		base.Remove(snapshot);
	}
}
