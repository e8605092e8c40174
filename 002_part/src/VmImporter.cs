using System;
using System.IO;
using System.Threading;
using Microsoft.VisualBasic.CompilerServices;
using Vim25Api;

public sealed class VmImporter
{
	private DateTime startTime;

	private DateTime endTime;

	private string status;

	private string vmName;

	private string sourceDirectory;

	private OvfPackage package;

	public VmImporter(string name, string directory)
	{
		startTime = default(DateTime);
		endTime = default(DateTime);
		status = string.Empty;
		vmName = string.Empty;
		sourceDirectory = string.Empty;
		package = null;
		vmName = name;
		sourceDirectory = directory;
	}

	private void CheckVersion(string version)
	{
		char[] array = new char[3] { '3', '4', '5' };
		char[] array2 = new char[3] { '4', '7', '8' };
		if (Array.IndexOf(array2, version[5]) > Array.IndexOf(array, Deployer.Context.Connection.GetServiceContent().about.version[0]))
		{
			throw new DeploymentException(14, version + LookupStrings.Get(-865959610) + Deployer.Context.Connection.GetServiceContent().about.version);
		}
	}

	public void Deploy(DeploySpec spec)
	{
		startTime = DateTime.Now;
		status = LookupStrings.Get(-865959877);
		Thread thread = new Thread(Heartbeat.KeepAlive);
		thread.IsBackground = true;
		thread.Start();
		string text = HostResolver.Resolve(spec.Folder);
		string[] array;
		try
		{
			array = Directory.GetFiles(sourceDirectory, LookupStrings.Get(-865958042));
			if (array.Length != 1)
			{
				throw new Exception();
			}
		}
		catch (Exception ex)
		{
			ProjectData.SetProjectError(ex);
			Exception ex2 = ex;
			throw new DeploymentException(8, ex2.Message);
		}
		package = new OvfPackage();
		package.Load(array[0]);
		CheckVersion(package.GetHardwareVersion());
		AppLogger.Log(LookupStrings.Get(-865958008));
		try
		{
			Deployer.Context.Connection.GetService().MakeDirectory(Deployer.Context.Connection.GetServiceContent().fileManager, LookupStrings.Get(-865959156) + spec.DatastoreName + LookupStrings.Get(-865958014) + spec.DestinationPath, spec.Folder, false, false);
		}
		catch (Exception ex)
		{
			ProjectData.SetProjectError(ex);
			Exception ex2 = ex;
			throw new DeploymentException(10, ex2.Message);
		}
		AppLogger.Log(LookupStrings.Get(-865957995));
		if (package.IsCompressed())
		{
			string[] array2 = Directory.GetFiles(sourceDirectory, LookupStrings.Get(-865957969));
			for (int i = 0; i < array2.Length; i++)
			{
				string text2 = array2[i];
				if (text2.EndsWith(LookupStrings.Get(-865957981)) | text2.EndsWith(LookupStrings.Get(-865957968)) | text2.EndsWith(LookupStrings.Get(-865957952)) & !(text2.Contains(LookupStrings.Get(-865957936)) | text2.Contains(LookupStrings.Get(-865957913))))
				{
					FileOps.Decompress(text2);
				}
			}
		}
		string[] files = Directory.GetFiles(sourceDirectory);
		for (int j = 0; j < files.Length; j++)
		{
			string text3 = files[j];
			string extension = Path.GetExtension(text3);
			if (Operators.CompareString(extension, LookupStrings.Get(-865957893), false) == 0 || Operators.CompareString(extension, LookupStrings.Get(-865953780), false) == 0)
			{
				FileProcessor processor = new FileProcessor(text3);
				processor.StripFolders(LookupStrings.Get(-865958711));
			}
			else if (Operators.CompareString(extension, LookupStrings.Get(-865953792), false) == 0 && !(text3.Contains(LookupStrings.Get(-865957936)) | text3.Contains(LookupStrings.Get(-865957913))))
			{
				FileProcessor processor2 = new FileProcessor(text3);
				processor2.StripFolders(LookupStrings.Get(-865953772));
			}
		}
		if (package.IsCompressed())
		{
			checked
			{
				string[] array3 = Directory.GetFiles(sourceDirectory, LookupStrings.Get(-865953729));
				for (int j = 0; j < array3.Length; j++)
				{
					string text4 = array3[j];
					FileOps.ReplaceFile(text4.Replace(LookupStrings.Get(-865959666), LookupStrings.Get(-865959574)), text4.Replace(LookupStrings.Get(-865959666), string.Empty));
				}
				string[] array4 = Directory.GetFiles(sourceDirectory);
				for (int j = 0; j < array4.Length; j++)
				{
					string text5 = array4[j];
					if (text5.EndsWith(LookupStrings.Get(-865957893)) | text5.EndsWith(LookupStrings.Get(-865953780)) | text5.EndsWith(LookupStrings.Get(-865953792)))
					{
						File.Delete(text5);
					}
				}
			}
		}
		try
		{
			CommandRunner.Request(Deployer.Context.Connection.Url.Replace(LookupStrings.Get(-865959491), LookupStrings.Get(-865959497)) + LookupStrings.Get(-865959707) + ArgEncoder.Encode(spec.DestinationPath) + LookupStrings.Get(-865959478) + ArgEncoder.Encode(text) + LookupStrings.Get(-865959461) + ArgEncoder.Encode(spec.DatastoreName));
		}
		catch (Exception ex)
		{
			ProjectData.SetProjectError(ex);
			Exception ex2 = ex;
			throw new DeploymentException(11, ex2.Message);
		}
		Deployer.Context.Connection.Disconnect();
		AppLogger.Log(LookupStrings.Get(-865953742) + package.GetName() + LookupStrings.Get(-865955944) + vmName);
		ResultReporter.UploadFiles(package.GetFiles(sourceDirectory), spec.DatastoreName, spec.DestinationPath, text, package.IsCompressed());
		AppLogger.Log(LookupStrings.Get(-865953721));
		Deployer.Context.Connection.Connect();
		ManagedObjectReference value = (ManagedObjectReference)Deployer.Context.PropertyService.GetPropertyValue(spec.ResourcePool, LookupStrings.Get(-865959103));
		ManagedObjectReference value2 = (ManagedObjectReference)Deployer.Context.PropertyService.GetPropertyValue(value, LookupStrings.Get(-865953703));
		ManagedObjectReference obj = (ManagedObjectReference)Deployer.Context.PropertyService.GetPropertyValue(spec.Folder, LookupStrings.Get(-865953686));
		AppLogger.Log(LookupStrings.Get(-865953669) + vmName);
		ManagedObjectReference key = null;
		key = Deployer.Context.Connection.GetService().RegisterVM_Task(obj, LookupStrings.Get(-865959156) + spec.DatastoreName + LookupStrings.Get(-865958014) + spec.DestinationPath + LookupStrings.Get(-865959707) + package.GetConfigurationFile(), vmName, false, value2, spec.ResourcePool);
		try
		{
			Deployer.Context.PropertyService.WaitForTaskCompletion(key);
		}
		catch (Exception ex)
		{
			ProjectData.SetProjectError(ex);
			Exception ex2 = ex;
			throw new DeploymentException(15, ex2.Message);
		}
		AppLogger.Log(LookupStrings.Get(-865953652) + vmName);
		endTime = DateTime.Now;
		status = LookupStrings.Get(-865959789);
	}
}
