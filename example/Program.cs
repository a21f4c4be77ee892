using System;
using UnityEngine;

/// <summary>
/// Starts the game in a scene (MainMenu unless named) and plays it from typed commands, one a line,
/// until the input ends or the game quits.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        try
        {
            Host.Start(args.Length > 0 ? args[0] : "MainMenu");
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null) Host.Run(line);
        // Конец ввода закрывает игру, как закрытие окна: PlayerPrefs сохраняются
        if (!Application.quitRequested) Application.Quit();
        return 0;
    }
}
