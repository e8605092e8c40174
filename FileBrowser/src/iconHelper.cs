using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace FileBrowser
{
	/// <summary>
	/// The shell's icon for a file extension or for a folder.
	/// </summary>
	public static class iconHelper
	{
		public enum IconSize
		{
			Large,
			Small
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		private const uint SHGFI_ICON = 0x100;
		private const uint SHGFI_SMALLICON = 0x1;
		private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
		private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
		private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SHGetFileInfo(string path, uint attributes, ref SHFILEINFO info, uint size, uint flags);

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr icon);

		private static Icon Get(string path, uint attributes, IconSize size)
		{
			SHFILEINFO info = new SHFILEINFO();
			// SHGFI_USEFILEATTRIBUTES makes the shell go by the name and attributes alone, so the
			// path need not exist on disk.
			uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (size == IconSize.Small ? SHGFI_SMALLICON : 0);
			SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags);
			// The clone is what is returned, so the handle the shell handed out can be destroyed
			// right after.
			Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
			DestroyIcon(info.hIcon);
			return icon;
		}

		public static Icon GetFileIcon(string extension, IconSize size)
		{
			// Only the extension matters to the shell here, e.g. ".txt" asks for "file.txt".
			return Get("file" + extension, FILE_ATTRIBUTE_NORMAL, size);
		}

		public static Icon GetFolderIcon(IconSize size)
		{
			return Get("folder", FILE_ATTRIBUTE_DIRECTORY, size);
		}
	}
}
