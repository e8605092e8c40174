using System.Configuration;

namespace Deployment.My
{
	/// <summary>
	/// The program's settings; it declares none of its own.
	/// </summary>
	internal sealed class MySettings : ApplicationSettingsBase
	{
		public static MySettings Default { get; } = new MySettings();
	}
}
