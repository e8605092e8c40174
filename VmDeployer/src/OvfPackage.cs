using System.IO;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// The OVF descriptor of the VM to import: its virtual system, hardware version and file references.
/// </summary>
public sealed class OvfPackage
{
	private XDocument descriptor;

	public void Load(string path)
	{
		descriptor = XDocument.Load(path);
	}

	private XElement[] Elements(string name)
	{
		return descriptor.Descendants().Where(e => e.Name.LocalName == name).ToArray();
	}

	private static string Attribute(XElement element, string name)
	{
		return element.Attributes().First(a => a.Name.LocalName == name).Value;
	}

	/// <summary>
	/// The virtual hardware version, such as vmx-07.
	/// </summary>
	public string GetHardwareVersion()
	{
		return Elements("VirtualSystemType")[0].Value;
	}

	/// <summary>
	/// Whether the referenced files are compressed.
	/// </summary>
	public bool IsCompressed()
	{
		return Elements("File").Any(f => f.Attributes().Any(a => a.Name.LocalName == "compression"));
	}

	/// <summary>
	/// The name of the virtual system.
	/// </summary>
	public string GetName()
	{
		return Attribute(Elements("VirtualSystem")[0], "id");
	}

	/// <summary>
	/// The referenced files, as paths in the given directory.
	/// </summary>
	public string[] GetFiles(string directory)
	{
		return Elements("File").Select(f => Path.Combine(directory, Attribute(f, "href"))).ToArray();
	}

	/// <summary>
	/// The configuration file that is registered on the host.
	/// </summary>
	public string GetConfigurationFile()
	{
		return GetName() + ".vmx";
	}
}
