using System;
using System.Threading;

public sealed class Heartbeat
{
	/// <summary>
	/// Keeps the host session from timing out during a long import: a cheap read every minute while
	/// the connection is open.
	/// </summary>
	public static void KeepAlive()
	{
		while (true)
		{
			Thread.Sleep(60000);
			try
			{
				if (Deployer.Context.Connection.GetState() == TaskStatus.ConnectionState.Connected)
				{
					Deployer.Context.PropertyService.GetPropertyValue(Deployer.Context.Connection.GetRootFolder(), LookupStrings.Get(-865959084));
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
