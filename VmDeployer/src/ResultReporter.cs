using System.IO;
using System.Net;

public sealed class ResultReporter
{
	/// <summary>
	/// Uploads the files into the datastore folder. Unpacked working copies (a compressed package)
	/// are removed once they are uploaded.
	/// </summary>
	public static void UploadFiles(string[] files, string datastore, string path, string datacenter, bool unpacked)
	{
		using (WebClient client = new WebClient())
		{
			client.Credentials = new NetworkCredential(Deployer.Context.Connection.UserName, Deployer.Context.Connection.Password);
			foreach (string file in files)
			{
				client.UploadFile(FileOps.DatastoreUrl(path + LookupStrings.Get(-865959707) + Path.GetFileName(file), datacenter, datastore), "PUT", file);
				if (unpacked)
				{
					File.Delete(file);
				}
			}
		}
	}
}
