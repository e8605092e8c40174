using System;

/// <summary>
/// Carries a numeric error code with its message and logs both as soon as it is constructed.
/// </summary>
public sealed class DeploymentException : ApplicationException
{
	public int ErrorCode;

	public DeploymentException(int code, string message)
		: base(message)
	{
		ErrorCode = code;
		AppLogger.Log(LookupStrings.Get(-865955961) + code.ToString() + LookupStrings.Get(-865955944) + message);
	}
}
