using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace gps.Tests
{
	/// <summary>
	/// A web server that answers every request with the same raw HTTP response, such as a proxy's
	/// error page; the program is pointed at it while it runs.
	/// </summary>
	sealed class Page : IDisposable
	{
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		readonly string address = Inet.m_ServerAddress;

		public Page(string response)
		{
			listener.Start();
			Inet.m_ServerAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
			Thread thread = new Thread(() =>
			{
				try
				{
					while (true)
						using (TcpClient client = listener.AcceptTcpClient())
						{
							NetworkStream stream = client.GetStream();
							byte[] b = new byte[4096];
							StringBuilder request = new StringBuilder();
							int n;
							while (!request.ToString().Contains("\r\n\r\n") && (n = stream.Read(b, 0, b.Length)) > 0)
								request.Append(Encoding.ASCII.GetString(b, 0, n));
							b = Encoding.ASCII.GetBytes(response);
							stream.Write(b, 0, b.Length);
						}
				}
				catch (Exception)
				{
					// stopped
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public void Dispose()
		{
			listener.Stop();
			Inet.m_ServerAddress = address;
		}
	}
}
