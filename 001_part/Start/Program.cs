/*
 * The game's start: dotnet run --project 001_part/Start, then one action a line on standard input
 * (see Player). Debug.Log output is printed as it comes, each line once an action: repeats, such
 * as the per-frame logs of the race scene, are counted at the end of the action. The start exits
 * at the end of the input or when the game quits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

public static class Program
{
    public static void Main()
    {
        Collapsing output = new Collapsing(Console.Out);
        Console.SetOut(output);
        Player player = new Player(output);
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            output.WriteLine("> " + line);
            player.Do(line);
            output.EndAction();
        }
    }

    class Collapsing : TextWriter
    {
        readonly TextWriter inner;
        readonly HashSet<string> seen = new HashSet<string>();
        int repeats;

        public Collapsing(TextWriter inner)
        {
            this.inner = inner;
        }

        public override Encoding Encoding
        {
            get { return inner.Encoding; }
        }

        public override void WriteLine(string value)
        {
            if (seen.Add(value))
            {
                inner.WriteLine(value);
            }
            else
            {
                repeats++;
            }
        }

        public void EndAction()
        {
            if (repeats > 0)
            {
                inner.WriteLine("  (" + repeats + " repeated log lines)");
            }
            seen.Clear();
            repeats = 0;
        }
    }
}
