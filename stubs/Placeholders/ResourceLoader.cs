// Stand-in for the obfuscator's hidden call at the deployer's start (ResourceLoader.abb/abc and
// ReflectionInvoker.gk). It resolves no hidden member and answers that the start may go on.
public static class ResourceLoader
{
	public static ReflectionInvoker abb()
	{
		return new ReflectionInvoker();
	}

	public static object abc()
	{
		return null;
	}
}

public sealed class ReflectionInvoker
{
	public object gk(object target, string member, object[] arguments, object argumentNames, object typeArguments)
	{
		return true;
	}
}
