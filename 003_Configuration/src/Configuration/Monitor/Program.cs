using Configuration.Monitor.Logging;
using System.IO.Pipes;
using System.Threading;

namespace Configuration.Monitor
{
	/// <summary>
	/// Console entry point. The command-line arguments are accepted but not read.
	/// </summary>
	class Program
	{
        static void Main(string[] args)
		{

		}
	}
}
