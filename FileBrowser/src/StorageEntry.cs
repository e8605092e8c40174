using System;
using System.IO;
using System.Windows.Media;

namespace FileBrowser
{
	/// <summary>
	/// An entry of a folder: a file, with its size, or a folder, whose size text is null.
	/// </summary>
	public sealed class StorageEntry
	{
		public string fileName { get; set; }

		/// <summary>The size as text; null for a folder.</summary>
		public string SizeText { get; set; }

		/// <summary>The icon.</summary>
		public ImageSource Icon { get; set; }

		/// <summary>When the file was last changed.</summary>
		public DateTimeOffset? Modified { get; set; }

		private string path = string.Empty;

		private long size;

		private bool withIcon;

		public StorageEntry()
		{
		}

		public StorageEntry(string folderName)
		{
			fileName = folderName;
		}

		public StorageEntry(string fileName, string path, long size)
		{
			this.fileName = fileName;
			this.path = path;
			this.size = size;
			SizeText = MainWindow.FormatBytes(size);
		}

		/// <summary>Whether the entry's icon is shown.</summary>
		public bool ShowsIcon()
		{
			return withIcon;
		}

		public void SetShowsIcon(bool withIcon)
		{
			this.withIcon = withIcon;
		}

		/// <summary>The path in the storage; empty for a folder of a one-level listing.</summary>
		public string GetPath()
		{
			return path;
		}

		public long GetSize()
		{
			return size;
		}

		/// <summary>Takes a local file's name and size; false when it can't be read.</summary>
		public bool ReadLocalFile(string localPath)
		{
			try
			{
				FileInfo file = new FileInfo(localPath);
				using (file.OpenRead())
				{
				}
				fileName = file.Name;
				path = localPath;
				size = file.Length;
				Modified = file.LastWriteTime;
				SizeText = MainWindow.FormatBytes(size);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}
	}
}
