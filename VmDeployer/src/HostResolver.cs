using Microsoft.VisualBasic.CompilerServices;
using Vim25Api;

public sealed class HostResolver
{
	/// <summary>
	/// The name of the datacenter that holds the object (the object itself when it is one),
	/// found by following its parents.
	/// </summary>
	public static string Resolve(ManagedObjectReference reference)
	{
		while (Operators.CompareString(reference.type, LookupStrings.Get(-865959210), false) != 0)
		{
			reference = (ManagedObjectReference)Deployer.Context.PropertyService.GetPropertyValue(reference, LookupStrings.Get(-865959103));
		}
		return Conversions.ToString(Deployer.Context.PropertyService.GetPropertyValue(reference, LookupStrings.Get(-865959084)));
	}
}
