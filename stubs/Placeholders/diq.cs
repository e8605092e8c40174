// Stand-in for the obfuscator's hidden-string table of the file browser. It decodes nothing: every
// id comes back as its own invariant decimal text.
using System.Globalization;

public static class diq
{
	public static string xum(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
