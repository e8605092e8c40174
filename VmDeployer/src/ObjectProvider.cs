using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.CompilerServices;

[StandardModule]
[GeneratedCode("MyTemplate", "8.0.0.0")]
[HideModuleName]
internal sealed class ObjectProvider
{
	private static readonly ThreadStaticProvider<MyComputer> computerProvider = new ThreadStaticProvider<MyComputer>();

	private static readonly ThreadStaticProvider<ConsoleHost> applicationProvider = new ThreadStaticProvider<ConsoleHost>();

	private static readonly ThreadStaticProvider<User> userProvider = new ThreadStaticProvider<User>();

	private static readonly ThreadStaticProvider<ServiceGroup> groupsProvider = new ThreadStaticProvider<ServiceGroup>();

	[DebuggerHidden]
	internal static MyComputer GetComputer()
	{
		return ObjectProvider.computerProvider.GetInstance();
	}

	[DebuggerHidden]
	internal static ConsoleHost GetApplication()
	{
		return ObjectProvider.applicationProvider.GetInstance();
	}

	[DebuggerHidden]
	internal static User GetUser()
	{
		return ObjectProvider.userProvider.GetInstance();
	}

	[DebuggerHidden]
	internal static ObjectProvider.ServiceGroup GetGroups()
	{
		return ObjectProvider.groupsProvider.GetInstance();
	}

	[Microsoft.VisualBasic.MyGroupCollection("System.Web.Services.Protocols.SoapHttpClientProtocol", "Create__Instance__", "Dispose__Instance__", "")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class ServiceGroup
	{
		[DebuggerHidden]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ServiceGroup()
		{
		}

		[DebuggerHidden]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool Equals(object obj)
		{
			return base.Equals(RuntimeHelpers.GetObjectValue(obj));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerHidden]
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		[DebuggerHidden]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string ToString()
		{
			return base.ToString();
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	[ComVisible(false)]
	internal sealed class ThreadStaticProvider<T0> where T0 : new()
	{
		[ThreadStatic]
		private static T0 instance;

		[DebuggerHidden]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ThreadStaticProvider()
		{
		}

		[DebuggerHidden]
		internal T0 GetInstance()
		{
			if (ObjectProvider.ThreadStaticProvider<T0>.instance == null)
			{
				ObjectProvider.ThreadStaticProvider<T0>.instance = new T0();
			}
			return ObjectProvider.ThreadStaticProvider<T0>.instance;
		}
	}
}
