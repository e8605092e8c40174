using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;

namespace FileBrowser
{
	/// <summary>
	/// Blob storage: roots are containers, folders are name prefixes up to a '/', and a created
	/// folder is an empty blob whose name ends with '/'.
	/// </summary>
	public sealed class BlobStorage : Storage
	{
		private readonly MainWindow owner;

		private string account = string.Empty;

		private string key = string.Empty;

		private BlobServiceClient client;

		private string root = string.Empty;

		public BlobStorage(MainWindow owner)
		{
			this.owner = owner;
		}

		public override string Name => LookupStrings.Get(1774002689);

		public override bool Matches(string name, string account, string key)
		{
			return name == Name && account == this.account && key == this.key;
		}

		public override void Connect(string account, string key)
		{
			this.account = account;
			this.key = key;
			client = new BlobServiceClient(new Uri("https://" + account + ".blob.core.windows.net"), new StorageSharedKeyCredential(account, key));
		}

		public override List<string> GetRoots()
		{
			return client.GetBlobContainers().Select(c => c.Name).ToList();
		}

		public override string GetLocation(string path)
		{
			// Gives /account/root, with /path added when a path is given. root is the container
			// that the last List call used.
			return '/' + account + '/' + root + (path.Length > 0 ? "/" + path : string.Empty);
		}

		/// <summary>
		/// Splits at the first '/': the part before it is the container and the rest is the blob
		/// name. "box/a/b.txt" gives container "box" and name "a/b.txt", while "box" alone gives an
		/// empty name.
		/// </summary>
		private static string Blob(string path, out string container)
		{
			int slash = path.IndexOf('/');
			container = slash < 0 ? path : path.Substring(0, slash);
			return slash < 0 ? string.Empty : path.Substring(slash + 1);
		}

		private BlobClient BlobAt(string path)
		{
			string name = Blob(path, out string container);
			return client.GetBlobContainerClient(container).GetBlobClient(name);
		}

		private static StorageEntry File(string container, BlobItem blob, string fileName, bool withIcons)
		{
			StorageEntry entry = new StorageEntry(fileName, container + '/' + blob.Name, blob.Properties.ContentLength ?? 0);
			entry.Modified = blob.Properties.LastModified;
			entry.SetShowsIcon(withIcons);
			return entry;
		}

		public override IEnumerable<StorageEntry> List(string path, bool allBelow, bool withIcons)
		{
			// List also records the container in root, and Delete and CreateFolder work in that
			// container later.
			string prefix = Blob(path, out root);
			// The prefix must end with '/', so that folder "a" does not also match blobs under
			// "ab".
			if (prefix.Length > 0 && !prefix.EndsWith("/"))
			{
				prefix += "/";
			}
			string container = root;
			BlobContainerClient folder = client.GetBlobContainerClient(container);
			if (allBelow)
			{
				// A flat listing of everything below the prefix. Folder markers, whose names end
				// with '/', are left out, and each file name keeps its subfolders relative to the
				// prefix.
				return folder.GetBlobs(BlobTraits.None, BlobStates.None, prefix, default).Where(b => !b.Name.EndsWith("/"))
					.Select(b => File(container, b, b.Name.Substring(prefix.Length), withIcons));
			}
			// One level only: with "/" as the delimiter, deeper names come back as prefixes and
			// become folder entries. The folder's own marker blob is filtered out.
			return folder.GetBlobsByHierarchy(BlobTraits.None, BlobStates.None, "/", prefix).Where(i => i.IsPrefix || !i.Blob.Name.EndsWith("/"))
				.Select(i => i.IsPrefix ? new StorageEntry(i.Prefix.Substring(prefix.Length).TrimEnd('/')) : File(container, i.Blob, i.Blob.Name.Substring(prefix.Length), withIcons));
		}

		public override bool Delete(string path, bool isFolder)
		{
			BlobContainerClient folder = client.GetBlobContainerClient(root);
			if (!isFolder)
			{
				// Here path is a blob name inside root, without the container.
				return folder.DeleteBlobIfExists(path).Value;
			}
			// A folder is deleted one blob at a time under path + "/". The result is true whatever
			// the single deletes return.
			foreach (BlobItem blob in folder.GetBlobs(BlobTraits.None, BlobStates.None, path + "/", default))
			{
				folder.DeleteBlobIfExists(blob.Name);
			}
			return true;
		}

		public override StorageEntry GetEntry(string path)
		{
			BlobProperties properties = BlobAt(path).GetProperties().Value;
			// A folder's marker keeps its trailing '/' in its name.
			StorageEntry entry = new StorageEntry(path.Substring(path.TrimEnd('/').LastIndexOf('/') + 1), path, properties.ContentLength);
			entry.Modified = properties.LastModified;
			return entry;
		}

		public override bool Exists(string path)
		{
			return BlobAt(path).Exists().Value;
		}

		public override bool CreateRoot(string name)
		{
			// CreateIfNotExists gives null when the container exists already, so an existing name
			// returns false.
			return client.GetBlobContainerClient(name).CreateIfNotExists() != null;
		}

		public override string GetLocalPath(string path, string destination, string fileName)
		{
			// Blob names use '/'. They are turned into the local separator so that the subfolders
			// of a folder download are kept.
			return Path.Combine(destination, fileName.Replace('/', Path.DirectorySeparatorChar));
		}

		public override string GetAccount()
		{
			return account;
		}

		public override bool DeleteRoot(string name)
		{
			return client.GetBlobContainerClient(name).DeleteIfExists().Value;
		}

		public override bool CreateFolder(string path)
		{
			// A folder is an empty blob named path + "/". With overwrite set to false, an existing
			// marker makes Upload throw.
			client.GetBlobContainerClient(root).GetBlobClient(path + "/").Upload(new MemoryStream(), false);
			return true;
		}

		public override bool RootExists(string name)
		{
			return client.GetBlobContainerClient(name).Exists().Value;
		}

		public override Stream OpenRead(string path)
		{
			return BlobAt(path).OpenRead();
		}

		public override Stream OpenWrite(string path)
		{
			string name = Blob(path, out string container);
			// OpenWrite(true) replaces any blob that already has this name.
			return client.GetBlobContainerClient(container).GetBlockBlobClient(name).OpenWrite(true);
		}
	}
}
