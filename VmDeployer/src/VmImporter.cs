/*
 * Imports a virtual machine into a datastore folder and registers it on a host, starting from a
 * local folder that holds one package descriptor. Deploy runs its steps in a fixed order: version
 * check, destination folder, local file preparation, a server request, upload over a closed and
 * reopened connection, then registration. The guarded steps throw DeploymentException with codes
 * 8, 10, 11, 14 or 15, and nothing done by earlier steps is undone.
 */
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
		status = string.Empty;
		vmName = name;
		sourceDirectory = directory;
	}

	/// <summary>
	/// Looks up the sixth character of the hardware version in {4,7,8} and the first character of
	/// the server version in {3,4,5}, and rejects with code 14 when the hardware index is higher.
	/// For example, '7' (index 1) fails on a server version starting with '3' (index 0) and passes
	/// on one starting with '4'. An unknown hardware character gives -1 and never fails.
	/// </summary>
	private void CheckVersion(string version)
	{
		char[] hostVersions = new char[3] { '3', '4', '5' };
		char[] hardwareVersions = new char[3] { '4', '7', '8' };
		if (Array.IndexOf(hardwareVersions, version[5]) > Array.IndexOf(hostVersions, Deployer.Context.Connection.GetServiceContent().about.version[0]))
		{
			throw new DeploymentException(14, version + LookupStrings.Get(-865959610) + Deployer.Context.Connection.GetServiceContent().about.version);
		}
	}

	public void Deploy(DeploySpec spec)
	{
		startTime = DateTime.Now;
		status = LookupStrings.Get(-865959877);
		// The keep-alive thread is never joined, and being a background thread it does not keep
		// the process running by itself.
		Thread thread = new Thread(Heartbeat.KeepAlive);
		thread.IsBackground = true;
		thread.Start();
		string datacenter = HostResolver.Resolve(spec.Datacenter);
		string[] descriptors;
		try
		{
			descriptors = Directory.GetFiles(sourceDirectory, LookupStrings.Get(-865958042));
			// Exactly one matching descriptor must exist; none, several or an unreadable directory
			// all become code 8.
			if (descriptors.Length != 1)
			{
				throw new Exception();
			}
		}
		catch (Exception ex)
		{
			throw new DeploymentException(8, ex.Message);
		}
		package = new OvfPackage();
		package.Load(descriptors[0]);
		CheckVersion(package.GetHardwareVersion());
		AppLogger.Log(LookupStrings.Get(-865958008));
		try
		{
			Deployer.Context.Connection.GetService().MakeDirectory(Deployer.Context.Connection.GetServiceContent().fileManager, LookupStrings.Get(-865959156) + spec.DatastoreName + LookupStrings.Get(-865958014) + spec.DestinationPath, spec.Datacenter, false, false);
		}
		catch (Exception ex)
		{
			throw new DeploymentException(10, ex.Message);
		}
		AppLogger.Log(LookupStrings.Get(-865957995));
		if (package.IsCompressed())
		{
			string[] packed = Directory.GetFiles(sourceDirectory, LookupStrings.Get(-865957969));
			for (int i = 0; i < packed.Length; i++)
			{
				string file = packed[i];
				// & binds tighter than |, so the name exclusion applies only to the third suffix,
				// and files with the first two suffixes are always decompressed.
				if (file.EndsWith(LookupStrings.Get(-865957981)) | file.EndsWith(LookupStrings.Get(-865957968)) | file.EndsWith(LookupStrings.Get(-865957952)) & !(file.Contains(LookupStrings.Get(-865957936)) | file.Contains(LookupStrings.Get(-865957913))))
				{
					FileOps.Decompress(file);
				}
			}
		}
		string[] files = Directory.GetFiles(sourceDirectory);
		for (int j = 0; j < files.Length; j++)
		{
			string file = files[j];
			string extension = Path.GetExtension(file);
			if (Operators.CompareString(extension, LookupStrings.Get(-865957893), false) == 0 || Operators.CompareString(extension, LookupStrings.Get(-865953780), false) == 0)
			{
				FileProcessor processor = new FileProcessor(file);
				processor.StripFolders(LookupStrings.Get(-865958711));
			}
			else if (Operators.CompareString(extension, LookupStrings.Get(-865953792), false) == 0 && !(file.Contains(LookupStrings.Get(-865957936)) | file.Contains(LookupStrings.Get(-865957913))))
			{
				FileProcessor processor = new FileProcessor(file);
				processor.StripFolders(LookupStrings.Get(-865953772));
			}
		}
		if (package.IsCompressed())
		{
			string[] found = Directory.GetFiles(sourceDirectory, LookupStrings.Get(-865953729));
			for (int j = 0; j < found.Length; j++)
			{
				string file = found[j];
				FileOps.ReplaceFile(file.Replace(LookupStrings.Get(-865959666), LookupStrings.Get(-865959574)), file.Replace(LookupStrings.Get(-865959666), string.Empty));
			}
			// Files with the three processed extensions are deleted, but only for compressed
			// packages.
			string[] remaining = Directory.GetFiles(sourceDirectory);
			for (int j = 0; j < remaining.Length; j++)
			{
				string file = remaining[j];
				if (file.EndsWith(LookupStrings.Get(-865957893)) | file.EndsWith(LookupStrings.Get(-865953780)) | file.EndsWith(LookupStrings.Get(-865953792)))
				{
					File.Delete(file);
				}
			}
		}
		try
		{
			CommandRunner.Request(Deployer.Context.Connection.Url.Replace(LookupStrings.Get(-865959491), LookupStrings.Get(-865959497)) + LookupStrings.Get(-865959707) + ArgEncoder.Encode(spec.DestinationPath) + LookupStrings.Get(-865959478) + ArgEncoder.Encode(datacenter) + LookupStrings.Get(-865959461) + ArgEncoder.Encode(spec.DatastoreName));
		}
		catch (Exception ex)
		{
			throw new DeploymentException(11, ex.Message);
		}
		// The API session is closed for the upload and reopened afterwards, so the lookups below
		// run on a fresh connection.
		Deployer.Context.Connection.Disconnect();
		AppLogger.Log(LookupStrings.Get(-865953742) + package.GetName() + LookupStrings.Get(-865955944) + vmName);
		ResultReporter.UploadFiles(package.GetFiles(sourceDirectory), spec.DatastoreName, spec.DestinationPath, datacenter, package.IsCompressed());
		AppLogger.Log(LookupStrings.Get(-865953721));
		Deployer.Context.Connection.Connect();
		// The resource pool comes from the host's compute resource and the VM folder from the
		// datacenter. The registered configuration file lies inside the destination folder created
		// earlier.
		ManagedObjectReference computeResource = (ManagedObjectReference)Deployer.Context.PropertyService.GetPropertyValue(spec.Host, LookupStrings.Get(-865959103));
		ManagedObjectReference resourcePool = (ManagedObjectReference)Deployer.Context.PropertyService.GetPropertyValue(computeResource, LookupStrings.Get(-865953703));
		ManagedObjectReference vmFolder = (ManagedObjectReference)Deployer.Context.PropertyService.GetPropertyValue(spec.Datacenter, LookupStrings.Get(-865953686));
		AppLogger.Log(LookupStrings.Get(-865953669) + vmName);
		ManagedObjectReference task = Deployer.Context.Connection.GetService().RegisterVM_Task(vmFolder, LookupStrings.Get(-865959156) + spec.DatastoreName + LookupStrings.Get(-865958014) + spec.DestinationPath + LookupStrings.Get(-865959707) + package.GetConfigurationFile(), vmName, false, resourcePool, spec.Host);
		try
		{
			Deployer.Context.PropertyService.WaitForTaskCompletion(task);
		}
		catch (Exception ex)
		{
			throw new DeploymentException(15, ex.Message);
		}
		AppLogger.Log(LookupStrings.Get(-865953652) + vmName);
		// endTime and status are set only after registration succeeds.
		endTime = DateTime.Now;
		status = LookupStrings.Get(-865959789);
	}
}
