// Stand-in for the obfuscator's hidden-string tables of the deployer and the file browser. It
// decodes nothing: every id comes back as its own invariant decimal text, so Get(-865958544) is
// "-865958544".
using System.Globalization;

public static class LookupStrings
{
	public static string Get(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
