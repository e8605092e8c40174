using System.Collections.Generic;
using System.IO;

namespace FileBrowser
{
	/// <summary>
	/// A storage account: roots that hold folders and files. Paths start with their root
	/// ("root/folder/file") except where noted; those use the root of the last listing.
	/// </summary>
	public abstract class bea
	{
		/// <summary>The storage's name, as the source dialog gives it.</summary>
		public abstract string Name { get; }

		/// <summary>Whether this is the storage of that name, account and key.</summary>
		public abstract bool oto(string name, string account, string key);

		public abstract void oto(string account, string key);

		/// <summary>The roots.</summary>
		public abstract List<string> oto();

		/// <summary>The location shown for a path below the root of the last listing.</summary>
		public abstract string oto(string path);

		/// <summary>The entries of a folder: one level, or every file below it with its path from there.</summary>
		public abstract IEnumerable<cuz> oto(string path, bool allBelow, bool withIcons);

		/// <summary>Deletes a file or a folder below the root of the last listing.</summary>
		public abstract bool oto(string path, bool isFolder);

		/// <summary>The file at the path; throws where there is none.</summary>
		public abstract cuz GetEntry(string path);

		public abstract bool Exists(string path);

		/// <summary>Creates a root.</summary>
		public abstract bool otp(string name);

		/// <summary>The local file that a file of the storage is downloaded to.</summary>
		public abstract string otp(string path, string destination, string fileName);

		/// <summary>The account.</summary>
		public abstract string otp();

		/// <summary>Deletes a root.</summary>
		public abstract bool otq(string name);

		/// <summary>Creates a folder below the root of the last listing.</summary>
		public abstract bool otr(string path);

		/// <summary>Whether the root exists.</summary>
		public abstract bool ots(string name);

		public abstract Stream OpenRead(string path);

		public abstract Stream OpenWrite(string path);
	}
}
