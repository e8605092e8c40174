using System;

/// <summary>
/// A failed call to the host; ErrorCode is the error code that the report shows.
/// </summary>
public sealed class ApiFaultException : ApplicationException
{
	public int ErrorCode;

	public ApiFaultException(int code, string message)
		: base(message)
	{
		ErrorCode = code;
	}
}
