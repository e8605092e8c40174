using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;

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

	private static string HostAndPool;

	private static string DatastoreNames;

	private static string DatastoreAndFolder;

	private static string Result;

	private static string ErrorCode;

	private static string ErrorMessage;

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
		Deployer.HostAndPool = string.Empty;
		Deployer.DatastoreNames = string.Empty;
		Deployer.DatastoreAndFolder = string.Empty;
		Deployer.Result = string.Empty;
		Deployer.ErrorCode = LookupStrings.Get(-865958560);
		Deployer.ErrorMessage = string.Empty;
	}
	private static void ParseArguments(string[] args)
	{
		int start = 0;
		{
			int index;
			int last = checked(unchecked(args.Length) - 1);
			index = start;
			for (; index <= last; index = checked(index + 2))
			{
				bool match = true;
				if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958544), false) == 0))
				{
					Deployer.Server = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958524), false) == 0))
				{
					Deployer.UserName = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958505), false) == 0))
				{
					Deployer.Password = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958490), false) == 0))
				{
					Deployer.Operation = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958480), false) == 0))
				{
					Deployer.BackupCount = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958457), false) == 0))
				{
					Deployer.PowerOff = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958441), false) == 0))
				{
					Deployer.Snapshot = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958422), false) == 0))
				{
					Deployer.SnapshotMemory = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958407), false) == 0))
				{
					Deployer.PowerOn = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958385), false) == 0))
				{
					Deployer.NameValuePairs = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958370), false) == 0))
				{
					Deployer.HostAndPool = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958357), false) == 0))
				{
					Deployer.DatastoreNames = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958347), false) == 0))
				{
					Deployer.DatastoreAndFolder = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958330), false) == 0))
				{
					Deployer.Target = args[checked(index + 1)];
				}
				else if (match == (Operators.CompareString(args[index], LookupStrings.Get(-865958313), false) == 0))
				{
					Deployer.Location = args[checked(index + 1)];
				}
				else
				{
					if (match != (Operators.CompareString(args[index], LookupStrings.Get(-865958303), false) == 0))
					{
						continue;
					}
					Deployer.Quiesce = args[checked(index + 1)];
				}
			}
			return;
		}
	}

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
		File.Delete(AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865958614));
		File.Delete(AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865959140));
		File.Delete(AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865955984));
		Deployer.ParseArguments(args);
		Deployer.Context = new ServiceContext();
		Deployer.Context.Connection.Url = LookupStrings.Get(-865958239) + Deployer.Server + LookupStrings.Get(-865958218);
		Deployer.Context.Connection.UserName = Deployer.UserName;
		Deployer.Context.Connection.Password = Deployer.Password;
		try
		{
			AppLogger.Log(LookupStrings.Get(-865958197) + Deployer.Server);
			Deployer.Context.Connection.Connect();
			AppLogger.Log(LookupStrings.Get(-865958180) + Deployer.Server + LookupStrings.Get(-865955944) + Deployer.Context.Connection.GetServiceContent().about.fullName);
		}
		catch (Exception obj)
		{
			ProjectData.SetProjectError(obj);
			object message = obj.Message;
			ProjectData.ClearProjectError();
			Deployer.ReportAndWait(LookupStrings.Get(-865958228) + Conversions.ToString(5) + LookupStrings.Get(-865955944) + Conversions.ToString(message));
			return;
		}
		string text = Deployer.Operation;
		if (Operators.CompareString(text, LookupStrings.Get(-865958191), false) == 0)
		{
			AppLogger.Log(LookupStrings.Get(-865958172));
			string[] array = Deployer.Target.Split(new char[] { ';' });
			foreach (string value in array)
			{
				List<string> checksums = new List<string>();
				for (int num2 = 0; num2 <= Deployer.NameValuePairs.Split(new char[] { ';' }).Length - 1; num2 += 2)
				{
					if (Operators.CompareString(Deployer.NameValuePairs.Split(new char[] { ';' })[num2], value, false) == 0)
					{
						checksums.Add(Deployer.NameValuePairs.Split(new char[] { ';' })[num2 + 1]);
					}
				}
				CloneSpec cloneSpec = new CloneSpec(value, Deployer.Location, checksums, Conversions.ToInteger(Deployer.BackupCount));
				cloneSpec.PowerOffFirst = Conversions.ToBoolean(Interaction.IIf(Operators.CompareString(Deployer.PowerOff, LookupStrings.Get(-865958536), false) == 0, true, false));
				cloneSpec.UseSnapshot = Conversions.ToBoolean(Interaction.IIf(Operators.CompareString(Deployer.Snapshot, LookupStrings.Get(-865958536), false) == 0, true, false));
				cloneSpec.PowerOnAfter = Conversions.ToBoolean(Interaction.IIf(Operators.CompareString(Deployer.PowerOn, LookupStrings.Get(-865958536), false) == 0, true, false));
				cloneSpec.SnapshotMemory = Conversions.ToBoolean(Interaction.IIf(Operators.CompareString(Deployer.SnapshotMemory, LookupStrings.Get(-865958536), false) == 0, true, false));
				cloneSpec.Quiesce = Conversions.ToBoolean(Interaction.IIf(Operators.CompareString(Deployer.Quiesce, LookupStrings.Get(-865958536), false) == 0, true, false));
				try
				{
					cloneSpec.Backup();
					if (Operators.CompareString(Deployer.Result, string.Empty, false) != 0)
					{
						Deployer.Result += LookupStrings.Get(-865959610);
					}
					Deployer.Result = Deployer.Result + value + LookupStrings.Get(-865958146) + cloneSpec.GetFolder();
				}
				catch (ValidationException obj)
				{
					ProjectData.SetProjectError(obj);
					Deployer.ErrorCode = Conversions.ToString(-1);
					ProjectData.ClearProjectError();
				}
				catch (ApiFaultException obj)
				{
					ProjectData.SetProjectError(obj);
					ApiFaultException ex = obj;
					Deployer.ErrorCode = Conversions.ToString(ex.ErrorCode);
					Deployer.ErrorMessage = ex.Message;
					ProjectData.ClearProjectError();
				}
				catch (Exception obj)
				{
					ProjectData.SetProjectError(obj);
					Exception ex2 = obj;
					Deployer.ErrorCode = Conversions.ToString(100);
					Deployer.ErrorMessage = ex2.Message;
					ProjectData.ClearProjectError();
				}
			}
		}
		else if (Operators.CompareString(text, LookupStrings.Get(-865958154), false) == 0)
		{
			AppLogger.Log(LookupStrings.Get(-865958140));
			DeploySpec deploySpec = new DeploySpec();
			deploySpec.DatastoreName = Deployer.DatastoreNames.Split(new char[] { ';' })[0];
			deploySpec.Datastore = Deployer.DatastoreAndFolder.Split(new char[] { ';' })[0];
			deploySpec.Folder.type = LookupStrings.Get(-865959210);
			deploySpec.Folder.Value = Deployer.DatastoreAndFolder.Split(new char[] { ';' })[1];
			deploySpec.HostName = Deployer.HostAndPool.Split(new char[] { ';' })[0];
			deploySpec.ResourcePool.type = LookupStrings.Get(-865958794);
			deploySpec.ResourcePool.Value = Deployer.HostAndPool.Split(new char[] { ';' })[1];
			deploySpec.DestinationPath = Deployer.Target;
			VmImporter importer = new VmImporter(Deployer.Target.Substring(checked(Deployer.Target.LastIndexOf('/') + 1)), Deployer.Location);
			try
			{
				importer.Deploy(deploySpec);
			}
			catch (ValidationException obj)
			{
				ProjectData.SetProjectError(obj);
				Deployer.ErrorCode = Conversions.ToString(-1);
				ProjectData.ClearProjectError();
			}
			catch (DeploymentException obj)
			{
				ProjectData.SetProjectError(obj);
				DeploymentException ex3 = obj;
				Deployer.ErrorCode = Conversions.ToString(ex3.ErrorCode);
				Deployer.ErrorMessage = ex3.Message;
				ProjectData.ClearProjectError();
			}
			catch (Exception obj)
			{
				ProjectData.SetProjectError(obj);
				Exception ex4 = obj;
				Deployer.ErrorCode = Conversions.ToString(100);
				Deployer.ErrorMessage = ex4.Message;
				ProjectData.ClearProjectError();
			}
		}
		else if (Operators.CompareString(text, LookupStrings.Get(-865958114), false) == 0)
		{
			VmTasks vmTasks = new VmTasks();
			try
			{
				vmTasks.ListVirtualMachines();
			}
			catch (Exception obj)
			{
				ProjectData.SetProjectError(obj);
				Exception ex5 = obj;
				Deployer.ErrorCode = Conversions.ToString(51);
				Deployer.ErrorMessage = ex5.Message;
				ProjectData.ClearProjectError();
			}
		}
		else if (Operators.CompareString(text, LookupStrings.Get(-865958103), false) == 0)
		{
			VmTasks vmTasks2 = new VmTasks();
			try
			{
				vmTasks2.ListHostsAndDatastores();
			}
			catch (Exception obj)
			{
				ProjectData.SetProjectError(obj);
				Exception ex6 = obj;
				Deployer.ErrorCode = Conversions.ToString(61);
				Deployer.ErrorMessage = ex6.Message;
				ProjectData.ClearProjectError();
			}
		}
		if (Deployer.Context.Connection.GetState() == TaskStatus.ConnectionState.Connected)
		{
			AppLogger.Log(LookupStrings.Get(-865958085) + Deployer.Server);
			try
			{
				Deployer.Context.Connection.Disconnect();
			}
			catch (Exception obj)
			{
				ProjectData.SetProjectError(obj);
				ProjectData.ClearProjectError();
			}
		}
		string text2 = Deployer.ErrorCode;
		if (Operators.CompareString(text2, LookupStrings.Get(-865958560), false) == 0)
		{
			Deployer.ReportAndWait(LookupStrings.Get(-865958068) + Deployer.Result);
			return;
		}
		if (Operators.CompareString(text2, LookupStrings.Get(-865958079), false) == 0)
		{
			Deployer.ReportAndWait(LookupStrings.Get(-865958056) + Deployer.Result);
			return;
		}
		Deployer.ReportAndWait(string.Concat(new string[] { LookupStrings.Get(-865958228), Deployer.ErrorCode, LookupStrings.Get(-865955944), Deployer.ErrorMessage, LookupStrings.Get(-865955944), Deployer.Result }));
	}

	private static void ReportAndWait(string message)
	{
		AppLogger.Log(message);
		Thread.Sleep(2000);
	}
}
