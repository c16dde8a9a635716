// Replacement for the course server: the console program. Runs until the process is killed or Ctrl+C.
//   TaijiServer [--http-port N] [--login-port N] [--data FILE] [--version V] [--host NAME]
using System;
using System.Threading;

namespace TaijiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int httpPort = 80;
            int loginPort = 8000;
            string dataFile = Server.DefaultDataFile;
            string version = null;
            string host = "api.taiji.example";
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--http-port": httpPort = int.Parse(value); i++; break;
                    case "--login-port": loginPort = int.Parse(value); i++; break;
                    case "--data": dataFile = value; i++; break;
                    case "--version": version = value; i++; break;
                    case "--host": host = value; i++; break;
                    default:
                        Console.Error.WriteLine("usage: TaijiServer [--http-port N] [--login-port N] [--data FILE] [--version V] [--host NAME]");
                        return 2;
                }
            }
            Server server = new Server(dataFile, httpPort, loginPort, host);
            if (version != null)
            {
                server.Data.Version.Version = version;
            }
            server.Start();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
