// Starts the game on the engine stand-in: chickie [playerprefs-file]. One command a line on
// standard input; the screen is printed after each. Between commands the game runs on in real
// time, and what happened meanwhile is printed with the next screen.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string prefsFile = args.Length > 0 ? args[0] : "chickie-prefs.txt";
        Driver driver = new Driver(prefsFile);
        driver.Paced = true;
        Console.WriteLine(Driver.Help);
        Console.Write(driver.Show());
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string read;
            while ((read = Console.ReadLine()) != null) lines.Add(read);
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();
        string line;
        while (!driver.Quit && !lines.IsCompleted)
        {
            // While the player types, the player is at the keys: a domino picked stays in hand.
            Input.keyHeld = !lines.TryTake(out line);
            if (line != null) Console.Write(driver.Execute(line));
            else driver.Run(Driver.FrameTime);
        }
        if (!driver.Quit) driver.Execute("quit"); // the program ends as the player leaves it

        return 0;
    }
}
