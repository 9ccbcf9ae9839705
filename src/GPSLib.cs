using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace gps
{
	/// <summary>
	/// Reads NMEA sentences ($GPRMC and $GPGGA) from a GPS receiver on the serial port "COM" + n.
	/// A reader thread keeps the latest fix in the static GPSData.
	/// </summary>
	public class GPSLib
	{
		/// <summary>
		/// The latest fix, updated in place by the reader thread.
		/// </summary>
		public static GPSData GPSData = new GPSData();

		// The rates of FormOptionsGPS.cbBaudRate, tried in turn by Open(port).
		private static int[] BaudRates = new int[] { 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
		// Milliseconds that an opened port has to send a good sentence, and after which ValidNmea
		// goes false when they stop.
		private const int AnswerTime = 3000;
		private const int ValidTime = 5000;

		private SerialPort port;
		private Thread reader;
		private bool running;
		private bool nmeaSeen;
		private int lastNmeaTick;
		private int comPort;
		private int baudRate;

		public GPSLib()
		{
		}

		public bool PortOpened
		{
			get { return port != null && port.IsOpen; }
		}

		public bool ValidNmea
		{
			get { return nmeaSeen && Environment.TickCount - lastNmeaTick < ValidTime; }
		}

		public int ComPort
		{
			get { return comPort; }
		}

		public int BaudRate
		{
			get { return baudRate; }
		}

		/// <summary>
		/// Tries ports 1 to 10, each with every baud rate.
		/// </summary>
		public bool Open()
		{
			for (int i = 1; i <= 10; i++)
			{
				if (Open(i))
				{
					return true;
				}
			}
			return false;
		}

		public bool Open(int portnum)
		{
			for (int i = 0; i < BaudRates.Length; i++)
			{
				if (Open(portnum, BaudRates[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Opens the port and waits for a sentence with a good checksum; closes it again and
		/// returns false when none arrives in time.
		/// </summary>
		public bool Open(int portnum, int baud)
		{
			Close();
			try
			{
				port = new SerialPort("COM" + portnum, baud);
				port.ReadTimeout = 500;
				port.Open();
			}
			catch
			{
				port = null;
				return false;
			}

			GPSData = new GPSData();
			nmeaSeen = false;
			running = true;
			reader = new Thread(new ThreadStart(ReadThread));
			reader.IsBackground = true;
			reader.Start();

			int start = Environment.TickCount;
			while (!nmeaSeen && Environment.TickCount - start < AnswerTime)
			{
				Thread.Sleep(100);
			}
			if (!nmeaSeen)
			{
				Close();
				return false;
			}
			comPort = portnum;
			baudRate = baud;
			return true;
		}

		public bool Close()
		{
			try
			{
				running = false;
				if (port != null)
				{
					port.Close();
				}
				if (reader != null)
				{
					reader.Join(2000);
				}
			}
			catch
			{
				return false;
			}
			port = null;
			reader = null;
			nmeaSeen = false;
			return true;
		}

		// Mono raises no DataReceived, so the port is read here.
		private void ReadThread()
		{
			SerialPort p = port;
			while (running)
			{
				string line;
				try
				{
					line = p.ReadLine();
				}
				catch (TimeoutException)
				{
					continue;
				}
				catch
				{
					break;
				}
				if (Decode(line.Trim(), GPSData))
				{
					lastNmeaTick = Environment.TickCount;
					nmeaSeen = true;
				}
			}
		}

		/// <summary>
		/// Updates d from one $GPRMC or $GPGGA sentence; false when the sentence is of another
		/// kind or its checksum is wrong.
		/// </summary>
		public static bool Decode(string sentence, GPSData d)
		{
			int star = sentence.LastIndexOf('*');
			if (!sentence.StartsWith("$") || star < 0 || star + 3 != sentence.Length)
			{
				return false;
			}
			int sum = 0;
			for (int i = 1; i < star; i++)
			{
				sum ^= sentence[i];
			}
			if (sentence.Substring(star + 1).ToUpper(CultureInfo.InvariantCulture) != sum.ToString("X2"))
			{
				return false;
			}

			string[] f = sentence.Substring(0, star).Split(',');
			try
			{
				if (f[0] == "$GPRMC" && f.Length >= 10)
				{
					// Read whole before d changes, so that a refused sentence leaves it as it was.
					if (f[2] == "A")
					{
						string latText = null, lonText = null;
						float lat = Coordinate(f[3], f[4], 2, ref latText);
						float lon = Coordinate(f[5], f[6], 3, ref lonText);
						float speed = Number(f[7]) * 1.852f;
						float course = Number(f[8]);
						DateTime time = new DateTime(2000 + Int(f[9], 4), Int(f[9], 2), Int(f[9], 0),
							Int(f[1], 0), Int(f[1], 2), Int(f[1], 4), DateTimeKind.Utc);
						d.Latitude = lat;
						d.LatitudeString = latText;
						d.Longitude = lon;
						d.LongitudeString = lonText;
						d.Speed = speed;
						d.Course = course;
						d.TimeGPS = time;
					}
					d.Status = f[2] == "A";
				}
				else if (f[0] == "$GPGGA" && f.Length >= 10)
				{
					if (f[6] != "0" && f[9] != "")
					{
						d.Altitude = Number(f[9]);
					}
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		// ddmm.mmm (or dddmm.mmm) and a hemisphere to signed degrees, and to 60°01.979'N.
		private static float Coordinate(string value, string hemisphere, int degdigits, ref string text)
		{
			int deg = Convert.ToInt32(value.Substring(0, degdigits), CultureInfo.InvariantCulture);
			float min = Number(value.Substring(degdigits));
			text = deg + "°" + min.ToString("00.000", CultureInfo.InvariantCulture) + "'" + hemisphere;
			float result = deg + min / 60f;
			if (hemisphere == "S" || hemisphere == "W")
			{
				result = -result;
			}
			return result;
		}

		// An empty field (a receiver standing still may leave the course out) reads as 0.
		private static float Number(string s)
		{
			return s == "" ? 0f : Convert.ToSingle(s, CultureInfo.InvariantCulture);
		}

		private static int Int(string s, int index)
		{
			return Convert.ToInt32(s.Substring(index, 2), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Metres between two points on a sphere (spherical law of cosines).
		/// </summary>
		public static double GPSDistance(double lon1, double lat1, double lon2, double lat2)
		{
			double rad = Math.PI / 180d;
			double cos = Math.Sin(lat1 * rad) * Math.Sin(lat2 * rad) +
				Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Cos((lon2 - lon1) * rad);
			// Rounding can take it just past 1 for equal points.
			return 6371000d * Math.Acos(Math.Max(-1d, Math.Min(1d, cos)));
		}

		/// <summary>
		/// meteringSystem 0 is metric (m, km), 1 English (ft, mi).
		/// </summary>
		public static string DistanceToString(double metres, int meteringSystem)
		{
			if (meteringSystem == 1)
			{
				if (metres < 1609.344d)
				{
					return (metres / 0.3048d).ToString("0", CultureInfo.InvariantCulture) + " ft";
				}
				return (metres / 1609.344d).ToString("0.00", CultureInfo.InvariantCulture) + " mi";
			}
			if (metres < 1000d)
			{
				return metres.ToString("0", CultureInfo.InvariantCulture) + " m";
			}
			return (metres / 1000d).ToString("0.00", CultureInfo.InvariantCulture) + " km";
		}

		public static string SpeedToString(float kmh, int meteringSystem)
		{
			if (meteringSystem == 1)
			{
				return (kmh / 1.609344f).ToString("0.0", CultureInfo.InvariantCulture) + " mph";
			}
			return kmh.ToString("0.0", CultureInfo.InvariantCulture) + " km/h";
		}
	}
}
