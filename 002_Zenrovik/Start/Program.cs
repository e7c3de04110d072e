/*
 * The modeller's start: plays the Unity editor's part. It runs the editor bootstrap, creates a
 * modeller object, then reads one action a line from standard input and prints plainly:
 *   <Command class> [Property=value ...]   runs the command on the modeller through UMXCommandService
 *                                          (vectors as x,y,z; arrays as a,b,c, or a;b;c when the
 *                                          items are vectors or lists; types by class name; values
 *                                          may also name constructor or Assign parameters)
 *   undo | redo                            flips the undo mark of the last (next) command, as the
 *                                          editor's undo does, and lets the service replay it
 *   save <file> | load <file>              writes or reads the modeller's data pack (version 5)
 *   print                                  counts, positions, selection, modifiers, built mesh
 *   ui ...                                 open the UI framework's example window, send it mouse
 *                                          and key events and print what it drew (see UserInterface)
 * Empty lines and lines starting with # are skipped. Each line is followed by one editor tick.
 */
using System;

namespace Zenrovik.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var editor = new Editor(Console.Out);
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
                    {
                        editor.Do(line);
                        editor.Tick();
                    }
                }
                catch (Exception e)
                {
                    failures++;
                    var error = e is System.Reflection.TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                    Console.WriteLine($"error: {error.Message}");
                    Console.Error.WriteLine(error);
                }
            }
            userInterface.Close();
            return failures == 0 ? 0 : 1;
        }
    }
}
