using System;

public sealed class AppLogger
{
	/// <summary>
	/// The program's output: every step and the final report go to the console.
	/// </summary>
	public static void Log(string message)
	{
		Console.WriteLine(message);
	}
}
