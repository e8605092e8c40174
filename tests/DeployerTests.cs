using System;
using System.IO;
using Vim25Api;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one at a time because they share VIM_INVENTORY, Console.Out and the static
/// Deployer.Context.
/// </summary>
public class DeployerTests
{
	/// <summary>
	/// This is the path the deployer writes to: the base directory joined with the text the lookup
	/// table gives for the id, which in this build is the id itself.
	/// </summary>
	private static string ResultFile(int id)
	{
		return AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(id);
	}

	[Fact]
	public void ListingVmsConnectsWritesNamesAndDisksAndReportsSuccess()
	{
		Host.Write("5.5", Host.Vm("vm-10", "web01", true, string.Empty, "web01"), Host.Vm("vm-11", "db01", false, string.Empty));
		// Arguments and expected output are the decimal texts the lookup table returns for ids, so
		// they match what the deployer compares and prints.
		string output = Host.Run("secret", "-865958490", "-865958114");
		Assert.Contains("-865958180esx01-865955944Test host", output);
		Assert.Contains("-865958085esx01", output);
		Assert.Equal("-865958068", Host.LastLine(output));
		Assert.Equal(new[] { "web01", "db01" }, File.ReadAllLines(ResultFile(-865958614)));
		Assert.Equal(new[] { "web01;[ds1] web01/web01.vmdk" }, File.ReadAllLines(ResultFile(-865959140)));
	}

	[Fact]
	public void ListingPlacementsWritesHostsAndDatastoresWithTheirIds()
	{
		Host.Write("5.5");
		string output = Host.Run("secret", "-865958490", "-865958103");
		Assert.Equal("-865958068", Host.LastLine(output));
		Assert.Equal(new[] { "esx01;host-7", "ds1;datacenter-2" }, File.ReadAllLines(ResultFile(-865955984)));
	}

	[Fact]
	public void ErrorsEndInTheirCodedReports()
	{
		// This VM has none of the properties that the listing reads.
		Host.Write("5.5", "<object type=\"VirtualMachine\" id=\"vm-12\" />");
		Assert.StartsWith("-8659582285-865955944Cannot complete login", Host.LastLine(Host.Run("wrong", "-865958490", "-865958114")));
		Assert.StartsWith("-86595822851-865955944", Host.LastLine(Host.Run("secret", "-865958490", "-865958114")));
		Host.Write("5.5");
		Assert.Equal("-865958228-1-865955944-865955944", Host.LastLine(Host.Run("secret", "-865958490", "-865958191", "-865958330", "nosuch", "-865958313", Host.Directory)));
	}

	[Fact]
	public void BackupPowersOffAndSnapshotsThenStopsAtThePlaceholderDatastorePath()
	{
		Host.Write("5.5", Host.Vm("vm-10", "web01", true, string.Empty, "web01"));
		string location = Path.Combine(Host.Directory, "backups");
		string output = Host.Run("secret", "-865958490", "-865958191", "-865958330", "web01", "-865958313", location, "-865958457", "-865958536");
		Assert.Contains("-865958228100-865955944", output);
		ManagedObjectReference vm = Deployer.Context.PropertyService.FindObjectByProperty(null, "VirtualMachine", "web01");
		VirtualMachine machine = new VirtualMachine("web01", vm);
		Assert.Equal(0, machine.GetPowerState());
		VirtualMachineSnapshotInfo info = (VirtualMachineSnapshotInfo)Deployer.Context.PropertyService.GetPropertyValue(vm, "-865953443");
		Assert.Equal("Backup", info.rootSnapshotList[0].name);
		Assert.Single(Directory.GetDirectories(Path.Combine(location, "web01")));
	}

	[Fact]
	public void BackupOfAnIndependentDiskStopsAtTheHiddenBackingMember()
	{
		Host.Write("5.5", Host.Vm("vm-10", "web01", true, Host.Disk, "web01"));
		string output = Host.Run("secret", "-865958490", "-865958191", "-865958330", "web01", "-865958313", Host.Directory);
		Assert.StartsWith("-865958228100-865955944", Host.LastLine(output));
		Assert.Contains("-865958836", Host.LastLine(output));
	}

	[Fact]
	public void ImportWithoutOneDescriptorReportsCode8()
	{
		Host.Write("5.5");
		string source = Path.Combine(Host.Directory, "source");
		Directory.CreateDirectory(source);
		File.WriteAllText(Path.Combine(source, "web02.ovf"), "<Envelope />");
		// Only web02.ovf is present, not the descriptor name that the next test writes through the
		// lookup table.
		string output = Host.Run("secret", "-865958490", "-865958154", "-865958357", "ds1", "-865958347", "ds1;datacenter-2", "-865958370", "esx01;host-7", "-865958330", "web02", "-865958313", source);
		Assert.StartsWith("-8659582288-865955944", Host.LastLine(output));
	}

	[Theory]
	[InlineData("4.1.0", "vmx-08", 14)]
	[InlineData("5.5.0", "vmx-08", 10)]
	public void ImportChecksTheHardwareVersionBeforeMakingTheFolder(string hostVersion, string hardware, int code)
	{
		Host.Write(hostVersion);
		// This connects without RunDeployment, so only the importer runs.
		Host.Connect();
		string source = Path.Combine(Host.Directory, "source");
		Directory.CreateDirectory(source);
		File.WriteAllText(Path.Combine(source, LookupStrings.Get(-865958042)),
			"<Envelope xmlns:ovf=\"o\"><VirtualSystem ovf:id=\"web02\"><VirtualSystemType>" + hardware + "</VirtualSystemType></VirtualSystem></Envelope>");
		DeploySpec spec = new DeploySpec();
		spec.Datacenter.type = LookupStrings.Get(-865959210);
		spec.Datacenter.Value = "datacenter-2";
		// With the same vmx-08 descriptor, a 4.1.0 host yields code 14 and a 5.5.0 host yields
		// code 10.
		DeploymentException error = Assert.Throws<DeploymentException>(() => new VmImporter("web02", source).Deploy(spec));
		Assert.Equal(code, error.ErrorCode);
	}

	[Fact]
	public void EncryptedTextComesBackWithItsPassword()
	{
		string encrypted = CryptoHelper.Encrypt("a secret text", "pass");
		Assert.NotEqual("a secret text", encrypted);
		Assert.Equal("a secret text", CryptoHelper.Decrypt(encrypted, "pass"));
	}
}
