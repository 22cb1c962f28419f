// The start: a console program that does the engine's part for the game's scripts (see README.md).
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Start.Boot(Options.FromCommandLine());
            Commands.Run(Console.In);
            return 0;
        }
    }
}
