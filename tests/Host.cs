using System;
using System.IO;
using System.Text;

/// <summary>
/// Writes a test's own inventory for the host stand-in and points VIM_INVENTORY at it.
/// </summary>
internal static class Host
{
	public const string Name = "-865959084";

	public static string Directory;

	public static string Prop(string name, string value)
	{
		return "<prop name=\"" + name + "\">" + value + "</prop>";
	}

	/// <summary>A VM with one disk file pair per given disk name, powered on or off.</summary>
	public static string Vm(string id, string name, bool on, string devices, params string[] disks)
	{
		StringBuilder files = new StringBuilder();
		StringBuilder layout = new StringBuilder();
		// Disk keys count up from 2000, the key that Disk uses, so only the first disk matches
		// that device.
		int key = 2000;
		foreach (string disk in disks)
		{
			// Each disk has a descriptor and a -flat extent file; the disk layout lists only the
			// descriptor.
			files.Append("<VirtualMachineFileLayoutExFileInfo><name>[ds1] " + name + "/" + disk + ".vmdk</name><type>-865953118</type></VirtualMachineFileLayoutExFileInfo>");
			files.Append("<VirtualMachineFileLayoutExFileInfo><name>[ds1] " + name + "/" + disk + "-flat.vmdk</name><type>-865953079</type></VirtualMachineFileLayoutExFileInfo>");
			layout.Append("<VirtualMachineFileLayoutDiskLayout><key>" + key++ + "</key><diskFile><string>[ds1] " + name + "/" + disk + ".vmdk</string></diskFile></VirtualMachineFileLayoutDiskLayout>");
		}
		return "<object type=\"VirtualMachine\" id=\"" + id + "\">" + Prop(Name, name) + Prop("-865958918", on ? "-865958868" : "-865958883")
			+ "<prop name=\"-865953319\" type=\"Vim25Api.VirtualMachineFileLayoutExFileInfo[]\"><ArrayOfVirtualMachineFileLayoutExFileInfo>"
			+ "<VirtualMachineFileLayoutExFileInfo><name>[ds1] " + name + "/" + name + ".vmx</name><type>-865953307</type></VirtualMachineFileLayoutExFileInfo>" + files + "</ArrayOfVirtualMachineFileLayoutExFileInfo></prop>"
			+ "<prop name=\"-865953064\" type=\"Vim25Api.VirtualMachineFileLayoutDiskLayout[]\"><ArrayOfVirtualMachineFileLayoutDiskLayout>" + layout + "</ArrayOfVirtualMachineFileLayoutDiskLayout></prop>"
			+ "<prop name=\"-865958742\" type=\"Vim25Api.VirtualDevice[]\"><ArrayOfVirtualDevice xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" + devices + "</ArrayOfVirtualDevice></prop></object>";
	}

	public const string Disk = "<VirtualDevice xsi:type=\"VirtualDisk\"><key>2000</key><backing /><capacityInKB>1024</capacityInKB></VirtualDevice>";

	/// <summary>One datacenter with the VMs, a host and a datastore backed by a fresh folder.</summary>
	public static void Write(string version, params string[] vms)
	{
		// A fresh folder for each call keeps one test's datastore files apart from another's.
		Directory = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(Directory);
		// The datastore's path attribute makes Directory/ds1 the folder behind [ds1] paths; the
		// user and password match what Connect and Run pass.
		string xml = "<inventory user=\"root\" password=\"secret\"><about fullName=\"Test host\" version=\"" + version + "\" apiVersion=\"" + version + "\" />"
			+ "<names name=\"-865959084\" parent=\"-865959103\" state=\"-865953542\" result=\"-865953663\" error=\"-865953519\" power=\"-865958918\" poweredOn=\"-865958868\" poweredOff=\"-865958883\" snapshot=\"-865953443\" />"
			+ "<object type=\"Folder\" id=\"group-d1\"><object type=\"-865959210\" id=\"datacenter-2\">" + Prop(Name, "DC1")
			+ "<object type=\"Folder\" id=\"group-v3\">" + string.Concat(vms) + "</object>"
			+ "<object type=\"-865958794\" id=\"host-7\">" + Prop(Name, "esx01") + "</object>"
			+ "<object type=\"Datastore\" id=\"datastore-11\" path=\"ds1\">" + Prop(Name, "ds1") + "</object></object></object></inventory>";
		File.WriteAllText(Path.Combine(Directory, "inventory.xml"), xml);
		Environment.SetEnvironmentVariable("VIM_INVENTORY", Path.Combine(Directory, "inventory.xml"));
	}

	/// <summary>Connects Deployer.Context as RunDeployment does.</summary>
	public static void Connect()
	{
		Deployer.Context = new ServiceContext();
		Deployer.Context.Connection.UserName = "root";
		Deployer.Context.Connection.Password = "secret";
		Deployer.Context.Connection.Connect();
	}

	/// <summary>Runs the deployer with the connection arguments and returns what it printed.</summary>
	public static string Run(string password, params string[] args)
	{
		// The connection arguments come first, then the test's own; the password is a parameter so
		// that a test can make login fail.
		string[] all = new string[] { "-865958544", "esx01", "-865958524", "root", "-865958505", password };
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		// Each run starts from the deployer's initial state, as a new process would.
		typeof(Deployer).TypeInitializer.Invoke(null, null);
		try
		{
			Deployer.RunDeployment(Concat(all, args));
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	private static string[] Concat(string[] a, string[] b)
	{
		string[] all = new string[a.Length + b.Length];
		a.CopyTo(all, 0);
		b.CopyTo(all, a.Length);
		return all;
	}

	public static string LastLine(string output)
	{
		// TrimEnd drops the trailing newline so that the last printed line is returned, and
		// TrimEnd('\r') strips the carriage return of Windows line ends.
		string[] lines = output.TrimEnd().Split('\n');
		return lines[lines.Length - 1].TrimEnd('\r');
	}
}
