/*
 * Gives module-level access to the shared application settings by returning the MySettings.Default
 * instance.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

[StandardModule]
[HideModuleName]
[DebuggerNonUserCode]
internal sealed class SettingsAccessor
{
	internal static Deployment.My.MySettings GetSettings()
	{
		return Deployment.My.MySettings.Default;
	}
}
