using System;
using LanbeTro.Helpers;

/// <summary>
/// Finds an installed application and encrypts a text, as the desktop program does:
/// Example.exe [executable name] [text]
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var executableName = args.Length > 0 ? args[0] : "notepad.exe";
        var text = args.Length > 1 ? args[1] : "secret";

        var path = PluginHelper.GetApplicationExePath(executableName);
        Console.WriteLine(string.IsNullOrEmpty(path) ? $"{executableName}: not found" : $"{executableName}: {path}");
        Console.WriteLine($"EncryptData(\"{text}\"): {CryptographyHelper.EncryptData(text)}");
    }
}
