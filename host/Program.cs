// dotnet run --project host [-- --data DIR] [switches]: boots the game, reports when it is ready and when the player is
// held, then runs about 60 frames a second while commands come in on stdin (see the README's "Start" section). The other
// switches stay on the command line the game reads (Environment.GetCommandLineArgs), as the Unity player's do.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".brivatia-host");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataPath = Path.GetFullPath(args[++i]);
                }
            }

            Console.WriteLine("[host] booting; data folder (Application.persistentDataPath): " + dataPath);
            GameHost host = GameHost.Boot(dataPath);

            CommandReader commands = new CommandReader(Console.In);
            commands.Start();
            Session session = new Session(host, commands);
            session.Run();
            Console.WriteLine("[host] ended after " + host.FrameCount + " frames");
            return 0;
        }
    }
}
