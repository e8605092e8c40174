using System;

/// <summary>
/// An argument that names nothing on the host; the report gives it code -1.
/// </summary>
public sealed class ValidationException : ApplicationException
{
	public ValidationException(string message)
		: base(message)
	{
	}
}
