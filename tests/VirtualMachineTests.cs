using System.Collections.Generic;
using Vim25Api;
using Xunit;

public class VirtualMachineTests
{
	private static VirtualMachine Machine(bool on, string devices, params string[] disks)
	{
		Host.Write("5.5", Host.Vm("vm-10", "web01", on, devices, disks));
		Host.Connect();
		// Each machine comes from a fresh inventory and connection, so snapshots and power state
		// start over.
		return new VirtualMachine("web01", Deployer.Context.PropertyService.FindObjectByProperty(null, "VirtualMachine", "web01"));
	}

	[Fact]
	public void PowerStatesMapToTheirCodesAndPowerOnStartsOnlyAStoppedMachine()
	{
		VirtualMachine vm = Machine(true, string.Empty);
		// Finding the machine leaves no container view open on the host.
		ManagedObjectReference viewManager = Deployer.Context.Connection.GetServiceContent().viewManager;
		Assert.Empty((ManagedObjectReference[])Deployer.Context.PropertyService.GetPropertyValue(viewManager, "viewList"));
		// The machine was written powered on, so its code is 2; after the graceful power-off, it
		// is 0.
		Assert.Equal(2, vm.GetPowerState());
		vm.PowerOn();
		Assert.Equal(2, vm.GetPowerState());
		vm.PowerOffGracefully();
		Assert.Equal(0, vm.GetPowerState());
		vm.PowerOn();
		Assert.Equal(2, vm.GetPowerState());
	}

	[Fact]
	public void SelectingASnapshotNameRemovesEverySnapshotOfThatName()
	{
		VirtualMachine vm = Machine(false, string.Empty);
		vm.AddSnapshot("a", string.Empty, false, false);
		vm.AddSnapshot("b", string.Empty, false, false);
		vm.AddSnapshot("a", string.Empty, false, false);
		vm.LoadSnapshots();
		vm.SelectSnapshot("a");
		VirtualMachineSnapshotInfo info = (VirtualMachineSnapshotInfo)Deployer.Context.PropertyService.GetPropertyValue(vm.GetReference(), "-865953443");
		// Both snapshots named a are removed, and b, which sat between them in the chain, is left.
		Assert.Equal("b", info.rootSnapshotList[0].name);
		Assert.Null(info.rootSnapshotList[0].childSnapshotList);
		vm.RemoveLastSnapshot();
		Assert.Null(Deployer.Context.PropertyService.GetPropertyValue(vm.GetReference(), "-865953443"));
	}

	[Fact]
	public void AFailedSnapshotTaskThrowsFault16WithTheHostsMessage()
	{
		VirtualMachine vm = Machine(false, string.Empty);
		VirtualMachineSnapshotTree gone = new VirtualMachineSnapshotTree { name = "x", snapshot = new ManagedObjectReference { type = "VirtualMachineSnapshot", Value = "snapshot-0" } };
		ApiFaultException error = Assert.Throws<ApiFaultException>(() => new SnapshotInfo(gone).Remove());
		Assert.Equal(16, error.ErrorCode);
		Assert.Contains("deleted", error.Message);
		vm.AddSnapshot("after", string.Empty, false, false);
		VirtualMachineSnapshotInfo info = (VirtualMachineSnapshotInfo)Deployer.Context.PropertyService.GetPropertyValue(vm.GetReference(), "-865953443");
		Assert.Equal("after", info.rootSnapshotList[0].name);
	}

	[Fact]
	public void DiskSelectionKeepsTheChosenDisksWithTheirExtents()
	{
		VirtualMachine vm = Machine(false, string.Empty, "a", "b");
		Assert.Equal(new[] { "[ds1] web01/b.vmdk", "[ds1] web01/b-flat.vmdk" }, vm.GetDiskFiles(new List<string> { "[ds1] web01/b.vmdk" }));
		// An empty selection gives all four files of both disks.
		Assert.Equal(4, vm.GetDiskFiles(new List<string>()).Length);
	}
}
