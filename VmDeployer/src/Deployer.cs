/*
 * Runs one command-line job against a virtualization server. After a startup check it deletes
 * three files beside the executable, reads flag/value pairs into static fields and connects the
 * shared Context. It then runs a backup, an import or one of two listings, disconnects and logs
 * one outcome line. Branches report failure only through ErrorCode and ErrorMessage, which the
 * final block turns into that line. Context is public and static because other classes reach the
 * connection through Deployer.Context, so it must be set before they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.VisualBasic.CompilerServices;

public sealed class Deployer
{
	private static string[] Arguments;

	public static ServiceContext Context;

	private static string Server;

	private static string UserName;

	private static string Password;

	private static string Operation;

	private static string Target;

	private static string Location;

	private static string Quiesce;

	private static string BackupCount;

	private static string PowerOff;

	private static string Snapshot;

	private static string SnapshotMemory;

	private static string PowerOn;

	private static string NameValuePairs;

	private static string HostAndId;

	private static string DatastoreNames;

	private static string DatastoreAndDatacenter;

	private static string Result;

	private static string ErrorCode;

	private static string ErrorMessage;

	/// <summary>
	/// Quiesce, PowerOff, SnapshotMemory and PowerOn start from a different lookup key than the
	/// marker the backup branch treats as enabled, while Snapshot starts from that marker itself.
	/// ErrorCode starts at the value the final block reads as no error.
	/// </summary>
	static Deployer()
	{
		Deployer.Server = string.Empty;
		Deployer.UserName = string.Empty;
		Deployer.Password = string.Empty;
		Deployer.Operation = string.Empty;
		Deployer.Target = string.Empty;
		Deployer.Location = string.Empty;
		Deployer.Quiesce = LookupStrings.Get(-865958560);
		Deployer.BackupCount = LookupStrings.Get(-865958536);
		Deployer.PowerOff = LookupStrings.Get(-865958560);
		Deployer.Snapshot = LookupStrings.Get(-865958536);
		Deployer.SnapshotMemory = LookupStrings.Get(-865958560);
		Deployer.PowerOn = LookupStrings.Get(-865958560);
		Deployer.NameValuePairs = string.Empty;
		Deployer.HostAndId = string.Empty;
		Deployer.DatastoreNames = string.Empty;
		Deployer.DatastoreAndDatacenter = string.Empty;
		Deployer.Result = string.Empty;
		Deployer.ErrorCode = LookupStrings.Get(-865958560);
		Deployer.ErrorMessage = string.Empty;
	}

	/// <summary>
	/// Reads args as key/value pairs, stepping by two and comparing case-sensitively. Unknown keys
	/// are skipped together with their values, and a repeated key keeps its last value. An odd
	/// count makes the last key read past the array, which throws IndexOutOfRangeException.
	/// </summary>
	private static void ParseArguments(string[] args)
	{
		for (int index = 0; index <= args.Length - 1; index += 2)
		{
			if (Operators.CompareString(args[index], LookupStrings.Get(-865958544), false) == 0)
			{
				Deployer.Server = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958524), false) == 0)
			{
				Deployer.UserName = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958505), false) == 0)
			{
				Deployer.Password = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958490), false) == 0)
			{
				Deployer.Operation = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958480), false) == 0)
			{
				Deployer.BackupCount = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958457), false) == 0)
			{
				Deployer.PowerOff = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958441), false) == 0)
			{
				Deployer.Snapshot = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958422), false) == 0)
			{
				Deployer.SnapshotMemory = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958407), false) == 0)
			{
				Deployer.PowerOn = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958385), false) == 0)
			{
				Deployer.NameValuePairs = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958370), false) == 0)
			{
				Deployer.HostAndId = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958357), false) == 0)
			{
				Deployer.DatastoreNames = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958347), false) == 0)
			{
				Deployer.DatastoreAndDatacenter = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958330), false) == 0)
			{
				Deployer.Target = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958313), false) == 0)
			{
				Deployer.Location = args[index + 1];
			}
			else if (Operators.CompareString(args[index], LookupStrings.Get(-865958303), false) == 0)
			{
				Deployer.Quiesce = args[index + 1];
			}
		}
	}

	/// <summary>
	/// Calls a method through ResourceLoader's reflection helper with the raw args and casts its
	/// result to bool; RunDeployment stops without output when that result is false.
	/// </summary>
	private static bool RunStartupCheck(string[] args)
	{
		ReflectionInvoker invoker = ResourceLoader.abb();
		return (bool)invoker.gk(ResourceLoader.abc(), "^4(EUI=6Tp", new object[] { args }, null, null);
	}

	[STAThread]
	public static void RunDeployment(string[] args)
	{
		if (!Deployer.RunStartupCheck(args))
		{
			return;
		}
		// The three files are deleted before parsing or connecting; File.Delete does nothing when
		// a file is absent.
		File.Delete(AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865958614));
		File.Delete(AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865959140));
		File.Delete(AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865955984));
		Deployer.ParseArguments(args);
		Deployer.Context = new ServiceContext();
		// The URL wraps the server argument in a fixed prefix and suffix, and VmImporter later
		// derives another URL from it by substitution.
		Deployer.Context.Connection.Url = LookupStrings.Get(-865958239) + Deployer.Server + LookupStrings.Get(-865958218);
		Deployer.Context.Connection.UserName = Deployer.UserName;
		Deployer.Context.Connection.Password = Deployer.Password;
		try
		{
			AppLogger.Log(LookupStrings.Get(-865958197) + Deployer.Server);
			Deployer.Context.Connection.Connect();
			AppLogger.Log(LookupStrings.Get(-865958180) + Deployer.Server + LookupStrings.Get(-865955944) + Deployer.Context.Connection.GetServiceContent().about.fullName);
		}
		catch (Exception ex)
		{
			// A connection failure is reported with code 5 and ends the run before any operation
			// runs.
			Deployer.ReportAndWait(LookupStrings.Get(-865958228) + Conversions.ToString(5) + LookupStrings.Get(-865955944) + ex.Message);
			return;
		}
		string operation = Deployer.Operation;
		if (Operators.CompareString(operation, LookupStrings.Get(-865958191), false) == 0)
		{
			AppLogger.Log(LookupStrings.Get(-865958172));
			// Target lists VM names separated by ';', and each is backed up in turn; one failing
			// VM does not stop the rest.
			foreach (string vm in Deployer.Target.Split(new char[] { ';' }))
			{
				List<string> disks = new List<string>();
				// NameValuePairs is a flat ';' list of VM/disk pairs. For example,
				// "vmA;d1;vmB;d2;vmA;d3" gives vmA the disks d1 and d3.
				for (int pair = 0; pair <= Deployer.NameValuePairs.Split(new char[] { ';' }).Length - 1; pair += 2)
				{
					if (Operators.CompareString(Deployer.NameValuePairs.Split(new char[] { ';' })[pair], vm, false) == 0)
					{
						disks.Add(Deployer.NameValuePairs.Split(new char[] { ';' })[pair + 1]);
					}
				}
				// BackupCount is converted outside the try, so a non-numeric value throws out of
				// RunDeployment instead of setting ErrorCode.
				CloneSpec cloneSpec = new CloneSpec(vm, Deployer.Location, disks, Conversions.ToInteger(Deployer.BackupCount));
				cloneSpec.PowerOffFirst = Operators.CompareString(Deployer.PowerOff, LookupStrings.Get(-865958536), false) == 0;
				cloneSpec.UseSnapshot = Operators.CompareString(Deployer.Snapshot, LookupStrings.Get(-865958536), false) == 0;
				cloneSpec.PowerOnAfter = Operators.CompareString(Deployer.PowerOn, LookupStrings.Get(-865958536), false) == 0;
				cloneSpec.SnapshotMemory = Operators.CompareString(Deployer.SnapshotMemory, LookupStrings.Get(-865958536), false) == 0;
				cloneSpec.Quiesce = Operators.CompareString(Deployer.Quiesce, LookupStrings.Get(-865958536), false) == 0;
				try
				{
					cloneSpec.Backup();
					// Each successful VM is appended to Result as its name, a fixed joiner and the
					// backup folder, with a separator between entries.
					if (Operators.CompareString(Deployer.Result, string.Empty, false) != 0)
					{
						Deployer.Result += LookupStrings.Get(-865959610);
					}
					Deployer.Result = Deployer.Result + vm + LookupStrings.Get(-865958146) + cloneSpec.GetFolder();
				}
				catch (ValidationException)
				{
					Deployer.ErrorCode = Conversions.ToString(-1);
				}
				catch (ApiFaultException ex)
				{
					Deployer.ErrorCode = Conversions.ToString(ex.ErrorCode);
					Deployer.ErrorMessage = ex.Message;
				}
				catch (Exception ex)
				{
					Deployer.ErrorCode = Conversions.ToString(100);
					Deployer.ErrorMessage = ex.Message;
				}
			}
		}
		else if (Operators.CompareString(operation, LookupStrings.Get(-865958154), false) == 0)
		{
			AppLogger.Log(LookupStrings.Get(-865958140));
			DeploySpec deploySpec = new DeploySpec();
			// Only the first DatastoreNames entry is used. DatastoreAndDatacenter and HostAndId
			// each need a second ';' part, or index 1 throws outside the try.
			deploySpec.DatastoreName = Deployer.DatastoreNames.Split(new char[] { ';' })[0];
			deploySpec.Datastore = Deployer.DatastoreAndDatacenter.Split(new char[] { ';' })[0];
			deploySpec.Datacenter.type = LookupStrings.Get(-865959210);
			deploySpec.Datacenter.Value = Deployer.DatastoreAndDatacenter.Split(new char[] { ';' })[1];
			deploySpec.HostName = Deployer.HostAndId.Split(new char[] { ';' })[0];
			deploySpec.Host.type = LookupStrings.Get(-865958794);
			deploySpec.Host.Value = Deployer.HostAndId.Split(new char[] { ';' })[1];
			deploySpec.DestinationPath = Deployer.Target;
			// The VM name is the part of Target after its last '/', so "dir/sub/vm1" gives "vm1".
			// With no '/', LastIndexOf returns -1 and the whole of Target is used.
			VmImporter importer = new VmImporter(Deployer.Target.Substring(Deployer.Target.LastIndexOf('/') + 1), Deployer.Location);
			try
			{
				importer.Deploy(deploySpec);
			}
			catch (ValidationException)
			{
				Deployer.ErrorCode = Conversions.ToString(-1);
			}
			catch (DeploymentException ex)
			{
				Deployer.ErrorCode = Conversions.ToString(ex.ErrorCode);
				Deployer.ErrorMessage = ex.Message;
			}
			catch (Exception ex)
			{
				Deployer.ErrorCode = Conversions.ToString(100);
				Deployer.ErrorMessage = ex.Message;
			}
		}
		else if (Operators.CompareString(operation, LookupStrings.Get(-865958114), false) == 0)
		{
			VmTasks vmTasks = new VmTasks();
			try
			{
				vmTasks.ListVirtualMachines();
			}
			catch (Exception ex)
			{
				Deployer.ErrorCode = Conversions.ToString(51);
				Deployer.ErrorMessage = ex.Message;
			}
		}
		else if (Operators.CompareString(operation, LookupStrings.Get(-865958103), false) == 0)
		{
			VmTasks vmTasks = new VmTasks();
			try
			{
				vmTasks.ListHostsAndDatastores();
			}
			catch (Exception ex)
			{
				Deployer.ErrorCode = Conversions.ToString(61);
				Deployer.ErrorMessage = ex.Message;
			}
		}
		// Disconnect runs only while still connected, and its errors are swallowed, so they cannot
		// replace the outcome message.
		if (Deployer.Context.Connection.GetState() == TaskStatus.ConnectionState.Connected)
		{
			AppLogger.Log(LookupStrings.Get(-865958085) + Deployer.Server);
			try
			{
				Deployer.Context.Connection.Disconnect();
			}
			catch (Exception)
			{
			}
		}
		// An ErrorCode still at its initial value means success and reports Result. One other
		// specific code gets its own message with Result, and any other code is logged with its
		// message and Result.
		string errorCode = Deployer.ErrorCode;
		if (Operators.CompareString(errorCode, LookupStrings.Get(-865958560), false) == 0)
		{
			Deployer.ReportAndWait(LookupStrings.Get(-865958068) + Deployer.Result);
			return;
		}
		if (Operators.CompareString(errorCode, LookupStrings.Get(-865958079), false) == 0)
		{
			Deployer.ReportAndWait(LookupStrings.Get(-865958056) + Deployer.Result);
			return;
		}
		Deployer.ReportAndWait(string.Concat(new string[] { LookupStrings.Get(-865958228), Deployer.ErrorCode, LookupStrings.Get(-865955944), Deployer.ErrorMessage, LookupStrings.Get(-865955944), Deployer.Result }));
	}

	/// <summary>
	/// Logs the message, then sleeps two seconds before returning.
	/// </summary>
	private static void ReportAndWait(string message)
	{
		AppLogger.Log(message);
		Thread.Sleep(2000);
	}
}
