using Configuration.Monitor.Logging;
using System;
using System.IO.Pipes;
using System.Threading;

namespace Configuration.Monitor
{
	/// <summary>
	/// Console entry point: runs the logging server and writes the body of each message it
	/// receives (a TSV line) to the console, until the input ends. The command-line arguments are
	/// accepted but not read.
	/// </summary>
	class Program
	{
        static void Main(string[] args)
		{
			var server = new LoggingServer();
			// The body follows the 16-character header, the host and the id.
			server.OnMessage += message => Console.WriteLine(message.Substring(16 + int.Parse(message.Substring(0, 4)) + int.Parse(message.Substring(4, 4))));
			while (Console.ReadLine() != null)
			{
			}
			// Ends the process and with it the server's pipe threads.
			Environment.Exit(0);
		}
	}
}
