using System.Collections.Generic;
using System.IO;

namespace FileBrowser
{
	/// <summary>
	/// A storage account: roots that hold folders and files. Paths start with their root
	/// ("root/folder/file") except where noted; those use the root of the last listing.
	/// </summary>
	public abstract class Storage
	{
		/// <summary>The storage's name, as the source dialog gives it.</summary>
		public abstract string Name { get; }

		/// <summary>Whether this is the storage of that name, account and key.</summary>
		public abstract bool Matches(string name, string account, string key);

		public abstract void Connect(string account, string key);

		/// <summary>The roots.</summary>
		public abstract List<string> GetRoots();

		/// <summary>The location shown for a path below the root of the last listing.</summary>
		public abstract string GetLocation(string path);

		/// <summary>The entries of a folder: one level, or every file below it with its path from there.</summary>
		public abstract IEnumerable<StorageEntry> List(string path, bool allBelow, bool withIcons);

		/// <summary>Deletes a file or a folder below the root of the last listing.</summary>
		public abstract bool Delete(string path, bool isFolder);

		/// <summary>The file at the path; throws where there is none.</summary>
		public abstract StorageEntry GetEntry(string path);

		public abstract bool Exists(string path);

		/// <summary>Creates a root.</summary>
		public abstract bool CreateRoot(string name);

		/// <summary>The local file that a file of the storage is downloaded to.</summary>
		public abstract string GetLocalPath(string path, string destination, string fileName);

		/// <summary>The account.</summary>
		public abstract string GetAccount();

		/// <summary>Deletes a root.</summary>
		public abstract bool DeleteRoot(string name);

		/// <summary>Creates a folder below the root of the last listing.</summary>
		public abstract bool CreateFolder(string path);

		/// <summary>Whether the root exists.</summary>
		public abstract bool RootExists(string name);

		public abstract Stream OpenRead(string path);

		public abstract Stream OpenWrite(string path);
	}
}
