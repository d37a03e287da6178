// Part of the stand-in for the game's server: `dotnet run --project stubs/GameServer -- <httpPort> <chatPort>`.
using System;
using System.IO;
using System.Threading;

namespace GameServerStandIn
{
	static class Program
	{
		static void Main(string[] args)
		{
			Server server = Server.Start(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? int.Parse(args[1]) : 0, Console.WriteLine);
			Console.WriteLine("GameServer http " + server.Url + " chat 127.0.0.1:" + server.ChatPort + " content " + server.State.Content.Folder);
			// runs until killed, or until a piped standard input closes (a terminal or /dev/null input is not watched)
			string input = null;
			try
			{
				input = File.ResolveLinkTarget("/proc/self/fd/0", false)?.FullName;
			}
			catch (Exception)
			{
			}
			if (Console.IsInputRedirected && input != "/dev/null")
			{
				Console.In.ReadToEnd();
				server.Stop();
			}
			else
			{
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
