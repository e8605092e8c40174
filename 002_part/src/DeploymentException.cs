using System;

public sealed class DeploymentException : ApplicationException
{
	public int ErrorCode;

	public DeploymentException(int code, string message)
		: base(message)
	{
		ErrorCode = 0;
		ErrorCode = code;
		AppLogger.agn(LookupStrings.yb(-865955961) + code.ToString() + LookupStrings.yb(-865955944) + message);
	}
}
