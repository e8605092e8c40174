using System;

/// <summary>
/// A failed call to the host; aeo is the error code that the report shows.
/// </summary>
public sealed class ApiFaultException : ApplicationException
{
	public int aeo;

	public ApiFaultException(int code, string message)
		: base(message)
	{
		aeo = code;
	}
}
