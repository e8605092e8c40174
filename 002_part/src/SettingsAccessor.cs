using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

[StandardModule]
[HideModuleName]
[DebuggerNonUserCode]
internal sealed class SettingsAccessor
{
	internal static UraniumVMware.My.MySettings GetSettings()
	{
		return UraniumVMware.My.MySettings.Default;
	}
}
