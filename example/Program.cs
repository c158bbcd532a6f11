// Starts the game on the engine stand-in: chickie [playerprefs-file]. One command a line on
// standard input; the screen is printed after each.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        string prefsFile = args.Length > 0 ? args[0] : "chickie-prefs.txt";
        Driver driver = new Driver(prefsFile);
        driver.Paced = true;
        Console.WriteLine(Driver.Help);
        Console.Write(driver.Show());
        string line;
        while (!driver.Quit && (line = Console.ReadLine()) != null)
        {
            Console.Write(driver.Execute(line));
        }
        if (!driver.Quit) driver.Execute("quit"); // the program ends as the player leaves it

        return 0;
    }
}
