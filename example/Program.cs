// The host's start: builds the scene and reads commands from standard input or a file.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        Runner.Start();
        using (TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In)
            Runner.Run(input, Console.Out);
    }
}
