/*
 * Console logging helpers marked Conditional("DEBUG"), so calls to them are kept only where the
 * calling code is built with the DEBUG symbol defined. Each one calls ToString on message, so a
 * null message throws.
 */
using System;
using System.Diagnostics;

public class Logger {
	public const int SPECIAL = 5;
	public const int VERBOSE = 1;
	public const int DEBUG = 2;
	public const int ERROR = 3;
	public const int NONE = 4;
	public static int logLevel = VERBOSE;
	[Conditional("DEBUG")]
	public static void Log (object message) {
		Console.WriteLine (message.ToString ());
	}

	[Conditional("DEBUG")]
	public static void LogErr (object message) {
		Console.Error.WriteLine (message.ToString ());
	}

	[Conditional("DEBUG")]
	public static void LogVerbose (object message) {
		Console.WriteLine (message.ToString ());
	}

	[Conditional("DEBUG")]
	public static void LogSpecial (object message) {
		Console.WriteLine (message.ToString ());
	}
}
