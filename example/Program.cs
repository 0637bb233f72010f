using System;
using UnityEngine;

/// <summary>
/// The start: boots the menu scene, then delivers the typed events from standard input, one a line;
/// the end of input quits. The optional argument names the PlayerPrefs file.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Engine.Boot(args.Length > 0 ? args[0] : null);
        Scenes.BuildMenu();
        Engine.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> {0}", line);
            Commands.Run(line);
        }
        Engine.Quit();
        return 0;
    }
}
