using System.Net;

public sealed class CommandRunner
{
	/// <summary>
	/// Asks the host for a datastore URL with the connection's credentials; a refused login or a
	/// missing folder throws.
	/// </summary>
	public static void Request(string url)
	{
		WebRequest request = WebRequest.Create(url);
		request.Credentials = new NetworkCredential(Deployer.Context.Connection.UserName, Deployer.Context.Connection.Password);
		request.GetResponse().Close();
	}
}
