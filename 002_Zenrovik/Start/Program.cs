/*
 * The modeller's start: plays the Unity editor's part. It runs the editor bootstrap, creates a
 * modeller object, then reads one action a line from standard input and prints plainly:
 *   <Command class> [Property=value ...]   runs the command on the modeller through UMXCommandService
 *                                          (vectors as x,y,z; arrays as a,b,c, of vectors as a;b;
 *                                          types and objects by class name; fields too; Rule.Field=v
 *                                          sets a field of the object or struct set before;
 *                                          components and matrices by their path under the modeller,
 *                                          empty for the modeller, %20 for a space; an EdMesh by
 *                                          an FFD modifier's name is its cage; another command's
 *                                          new faces (IBoolean2DShelf) by its class name are the
 *                                          last such command's (NewFacesCommand=InsetCommand); a PlaneEx as
 *                                          nx,ny,nz,d; an AnimationCurve as time:value,...; a
 *                                          Dictionary as key:value,...; other values as their constructor's arguments
 *                                          a;b or a struct's fields a;b; a modifier by its name); the
 *                                          command is made by the constructor taking the most values
 *                                          by name (see Editor.Create); values may also name the
 *                                          parameters of a shelf command's Assign, which is called
 *                                          after it runs, and its shelf is then updated (a command with a Check of
 *                                          those values runs it first and prints "refused"). Hotspot* commands work on the
 *                                          editor's open hotspot layout
 *   .Method [arg ...]                      calls a public method of the last command (else of the
 *                                          modeller's mesh) as the editor's tool does while it drags
 *                                          or dabs (.UpdatePosition 0,1,0 0,0,0 1,1,1, .Assign ...),
 *                                          then queues the modeller's rebuild as the tool does;
 *                                          a weight brush's Assign first starts each new vertex
 *                                          (StartModify), as the weight-paint tool does
 *   bone <name> <x,y,z> [parent path]      puts a bone under the modeller (or the bone at the path)
 *                                          at a world position, making it when it isn't there
 *   undo | redo                            flips the undo mark of the last (next) command, as the
 *                                          editor's undo does, and lets the service replay it
 *   save <file> | load <file> [version]    writes (version 5) or reads the modeller's data pack, of
 *                                          the version given (1-4 by OldDataPack's loaders; else 5)
 *   print                                  counts, positions, selection, modifiers, the hotspot
 *                                          layout, built mesh (and its UVs under auto hotspot)
 *   hotspot <channel mask>                 the modeller takes the open hotspot layout for
 *                                          automatic hotspot UVs, as its inspector does
 *   drag <dx,dy>                           the UV editor's drag of the layout that the last
 *                                          HotspotLayoutTranslateCommand took
 *   select <walker> [id ...]               the selection tool's loop, ring, grow and isolate picks:
 *                                          a tracker (EdgeLoopTracker 3, FaceLoopTracker 0 1) or a
 *                                          method of ElementSelectionImpl or EdMeshUtility
 *                                          (ExecuteIsolateFaceSelect, FindRingEdges 3); what it
 *                                          yields becomes the selection by ElemSelectionCommand
 *   material <name>                        adds a material slot (the default material so named), as
 *                                          the modeller's inspector does, and rebuilds
 *   classic <file>                         makes a classic modeller object from its JSON in the
 *                                          file and migrates it into the modeller
 *   ui ...                                 open the UI framework's example window, send it mouse
 *                                          (click, press, drag, release) and key events and print
 *                                          what it drew (see UserInterface)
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
