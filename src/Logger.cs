using System;
using System.Diagnostics;

public class Logger
{
    // Log Level
    public const int SPECIAL = 5;
    public const int VERBOSE = 1;
    public const int DEBUG = 2;
    public const int ERROR = 3;
    public const int NONE = 4;

    public static int logLevel = VERBOSE;

    [Conditional("DEBUG")]
    public static void Log(object dyn)
    {
        Console.WriteLine(dyn.ToString());
    }

    [Conditional("DEBUG")]
    public static void LogErr(object dyn)
    {
        Console.Error.WriteLine(dyn.ToString());
    }

    [Conditional("DEBUG")]
    public static void LogVerbose(object dyn)
    {
        Console.WriteLine(dyn.ToString());
    }

    [Conditional("DEBUG")]
    public static void LogSpecial(object dyn)
    {
        Console.WriteLine(dyn.ToString());
    }
}
