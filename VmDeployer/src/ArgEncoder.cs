using System;

public sealed class ArgEncoder
{
	/// <summary>
	/// Escapes a value for a query or path part of a datastore file URL.
	/// </summary>
	public static string Encode(string value)
	{
		return Uri.EscapeDataString(value);
	}
}
