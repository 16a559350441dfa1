// Stand-in for the game's account server, map service and promotion CDN, run as a program:
// `Server --port N --promo DIR` listens on http://127.0.0.1:N/ until the process is killed.
using System;
using System.IO;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = 8080;
        string promo = Path.Combine(AppContext.BaseDirectory, "promo");
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--promo") promo = args[++i];
        }
        var server = new StandInServer(port, promo);
        server.Start();
        Console.WriteLine("listening on " + server.Origin);
        Thread.Sleep(Timeout.Infinite);
    }
}
