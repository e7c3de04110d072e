/*
 * The game's start: dotnet run --project 001_part/Start, then one action a line on standard input
 * (see Player). Debug.Log output is printed as it comes; the start exits at the end of the input.
 */
using System;

public static class Program
{
    public static void Main()
    {
        new Player(Console.Out).Run(Console.In);
    }
}
