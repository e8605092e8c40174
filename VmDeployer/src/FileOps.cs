using System.IO;
using System.IO.Compression;

public sealed class FileOps
{
	/// <summary>
	/// Unpacks a gzip-compressed file in place.
	/// </summary>
	public static void Decompress(string file)
	{
		string unpacked = file + ".tmp";
		using (GZipStream input = new GZipStream(File.OpenRead(file), CompressionMode.Decompress))
		using (FileStream output = File.Create(unpacked))
		{
			input.CopyTo(output);
		}
		FileOps.ReplaceFile(unpacked, file);
	}

	/// <summary>
	/// Moves a file, replacing the one at the target.
	/// </summary>
	public static void ReplaceFile(string from, string to)
	{
		File.Delete(to);
		File.Move(from, to);
	}

	/// <summary>
	/// The host's URL of a datastore file, built as VirtualMachine builds it for a disk descriptor.
	/// </summary>
	public static string DatastoreUrl(string path, string datacenter, string datastore)
	{
		return Deployer.Context.Connection.Url.Replace(LookupStrings.Get(-865959491), LookupStrings.Get(-865959497)) + LookupStrings.Get(-865959707) + ArgEncoder.Encode(path) + LookupStrings.Get(-865959478) + ArgEncoder.Encode(datacenter) + LookupStrings.Get(-865959461) + ArgEncoder.Encode(datastore);
	}
}
