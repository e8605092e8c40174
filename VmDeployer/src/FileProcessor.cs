using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// A VM's text file of "name = value" lines: a .vmx configuration or a disk descriptor.
/// </summary>
public sealed class FileProcessor
{
	private string path;

	public FileProcessor(string path)
	{
		this.path = path;
	}

	/// <summary>
	/// Every line whose name ends with the key gets its value cut to the bare file name, so that the
	/// file points at the files beside it wherever it is put.
	/// </summary>
	public void StripFolders(string key)
	{
		string[] lines = File.ReadAllLines(path);
		for (int i = 0; i < lines.Length; i++)
		{
			int equals = lines[i].IndexOf('=');
			if (equals > 0 && lines[i].Substring(0, equals).Trim().EndsWith(key))
			{
				string value = lines[i].Substring(equals + 1).Trim().Trim('"');
				lines[i] = lines[i].Substring(0, equals).TrimEnd() + " = \"" + value.Substring(value.LastIndexOf('/') + 1) + "\"";
			}
		}
		File.WriteAllLines(path, lines);
	}

	/// <summary>
	/// The file named by the descriptor's first extent line (access, size, type, "file").
	/// </summary>
	public string ReadExtentFileName()
	{
		foreach (string line in File.ReadLines(path))
		{
			Match match = Regex.Match(line, "^(RW|RDONLY|NOACCESS) \\d+ \\S+ \"([^\"]+)\"");
			if (match.Success)
			{
				return match.Groups[2].Value;
			}
		}
		throw new InvalidDataException(path);
	}
}
