using System;
using System.Globalization;

/// <summary>
/// Starts the game: dotnet run --project host [--data DIR] [--seed N] [--scene sandbox], then one
/// command per line on standard input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string data = "save", scene = "main";
        int? seed = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--seed": seed = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                case "--scene": scene = args[i + 1]; break;
                default:
                    Console.Error.WriteLine("Unknown option " + args[i]);
                    return 2;
            }
        }
        var session = new Session(data, seed, scene);
        string line;
        while ((line = Console.ReadLine()) != null)
            if (!session.Execute(line)) return 0;
        session.Execute("quit");
        return 0;
    }
}
