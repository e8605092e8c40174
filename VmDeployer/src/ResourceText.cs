using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

[StandardModule]
[DebuggerNonUserCode]
[HideModuleName]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class ResourceText
{
	private static ResourceManager resourceManager;

	private static CultureInfo culture;

	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(ResourceText.resourceManager, null))
		{
			ResourceManager manager = new ResourceManager(LookupStrings.Get(-865958035), typeof(ResourceText).Assembly);
			ResourceText.resourceManager = manager;
		}
		return ResourceText.resourceManager;
	}

	internal static CultureInfo GetCulture()
	{
		return ResourceText.culture;
	}

	internal static void SetCulture(CultureInfo value)
	{
		ResourceText.culture = value;
	}
}
