using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace gps.Tests
{
	/// <summary>
	/// The web service stand-in on a free local port, with the program pointed at it as Main does
	/// from GPS_SERVER.
	/// </summary>
	sealed class Server : IDisposable
	{
		readonly Process process;

		public Server()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			string exe = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "server.exe");
			ProcessStartInfo start = new ProcessStartInfo("mono", exe + " " + port);
			start.UseShellExecute = false;
			process = Process.Start(start);
			Inet.m_ServerAddress = "http://127.0.0.1:" + port + "/";
			for (int i = 0; i < 50 && Inet.Get("i.aspx?a=none") != "0"; i++)
				Thread.Sleep(100);
		}

		/// <summary>
		/// A request made by hand, as from another device. Under Mono the program's own requests
		/// finish on the window's thread and may hold the connections that this one waits for, so
		/// the window's messages are handled meanwhile.
		/// </summary>
		public string Get(string query)
		{
			Task<string> get = Task.Run(() => Inet.Get("i.aspx?" + query));
			while (!get.Wait(10))
				Application.DoEvents();
			return get.Result;
		}

		public void Dispose()
		{
			process.Kill();
			process.WaitForExit();
			Inet.m_ServerAddress = "http://127.0.0.1:9/";
		}
	}
}
