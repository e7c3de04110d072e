/*
 * The modeller's start: plays the Unity editor's part. It reads one action a line from standard
 * input and prints plainly; `ui ...` lines open the UI framework's example window, send it mouse
 * and key events and print what it drew (see UserInterface). Empty lines and lines starting with
 * # are skipped.
 */
using System;

namespace Zenrovik.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var userInterface = new UserInterface(Console.Out);
            int failures = 0;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                try
                {
                    if (!userInterface.Do(line))
                        throw new ArgumentException($"unknown action '{line}'.");
                }
                catch (Exception e)
                {
                    failures++;
                    Console.WriteLine($"error: {e.Message}");
                    Console.Error.WriteLine(e);
                }
            }
            userInterface.Close();
            return failures == 0 ? 0 : 1;
        }
    }
}
