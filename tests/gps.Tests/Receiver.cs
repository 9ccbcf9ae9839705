using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace gps.Tests
{
	/// <summary>
	/// The GPS receiver stand-in on the pseudo-terminal COMn in the working folder, where GPSLib
	/// opens its ports, as make run starts it.
	/// </summary>
	sealed class Receiver : IDisposable
	{
		readonly Process socat;
		readonly string link;

		public Receiver(int port, double lat, double lon, int noFix = 0)
		{
			link = Path.Combine(Environment.CurrentDirectory, "COM" + port);
			string exe = Path.Combine(Path.GetDirectoryName(typeof(Receiver).Assembly.Location), "receiver.exe");
			ProcessStartInfo start = new ProcessStartInfo("socat",
				"PTY,link=" + link + ",raw,echo=0 \"EXEC:mono " + exe + " " + lat + " " + lon + " 40 45 " + noFix + "\"");
			start.UseShellExecute = false;
			socat = Process.Start(start);
			for (int i = 0; i < 50 && !File.Exists(link); i++)
				Thread.Sleep(100);
		}

		public void Dispose()
		{
			socat.Kill();
			socat.WaitForExit();
			File.Delete(link);
		}
	}
}
