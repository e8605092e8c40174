using System.IO;
using Xunit;

public class FileProcessorTests
{
	[Fact]
	public void KeyedValuesLoseTheirFoldersAndTheExtentIsRead()
	{
		string file = Path.GetTempFileName();
		File.WriteAllLines(file, new[] { "scsi0:0.fileName = \"/vmfs/volumes/ds1/web01/web01.vmdk\"", "displayName = \"web01\"", "RW 2048 VMFS \"web01-flat.vmdk\"" });
		FileProcessor processor = new FileProcessor(file);
		processor.StripFolders("fileName");
		// Only the value of the key ending in fileName loses its folders; the other lines stay as
		// written.
		Assert.Equal(new[] { "scsi0:0.fileName = \"web01.vmdk\"", "displayName = \"web01\"", "RW 2048 VMFS \"web01-flat.vmdk\"" }, File.ReadAllLines(file));
		Assert.Equal("web01-flat.vmdk", processor.ReadExtentFileName());
	}
}
