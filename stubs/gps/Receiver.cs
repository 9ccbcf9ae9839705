// GPS receiver stand-in: writes to standard output, once a second, the $GPRMC and $GPGGA
// sentences that a receiver sends on its serial line, moving at a given speed and course.
// socat gives it a pseudo-terminal as the serial port.
// Arguments: latitude longitude speed(km/h) course(degrees) [seconds without a fix first]
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace gps.stubs
{
	class Receiver
	{
		const double EarthRadius = 6371000d;

		static void Main(string[] args)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			double lat = double.Parse(args[0], inv);
			double lon = double.Parse(args[1], inv);
			double speed = double.Parse(args[2], inv);
			double course = double.Parse(args[3], inv);
			int noFix = args.Length > 4 ? int.Parse(args[4], inv) : 0;
			Stream output = Console.OpenStandardOutput();

			for (int second = 0; ; second++)
			{
				bool fix = second >= noFix;
				if (fix && second > noFix)
				{
					// One second at that speed along that course.
					double metres = speed / 3.6d;
					double rad = course * Math.PI / 180d;
					lat += metres * Math.Cos(rad) / EarthRadius * 180d / Math.PI;
					lon += metres * Math.Sin(rad) / (EarthRadius * Math.Cos(lat * Math.PI / 180d)) * 180d / Math.PI;
				}
				DateTime now = DateTime.UtcNow;
				string time = now.ToString("HHmmss.ff", inv);
				string position = Coordinate(lat, 2, "N", "S") + "," + Coordinate(lon, 3, "E", "W");
				string text =
					Sentence("GPRMC," + time + (fix ? ",A," + position : ",V,,,,") + "," +
						(fix ? (speed / 1.852d).ToString("0.0", inv) + "," + course.ToString("0.0", inv) : ",") +
						"," + now.ToString("ddMMyy", inv) + ",,") +
					Sentence("GPGGA," + time + "," + (fix ? position + ",1,08,0.9,12.0,M,16.0,M,," : ",,,,0,00,,,M,,M,,"));
				byte[] bytes = Encoding.ASCII.GetBytes(text);
				output.Write(bytes, 0, bytes.Length);
				output.Flush();
				Thread.Sleep(1000);
			}
		}

		// Signed degrees to NMEA's ddmm.mmmm (or dddmm.mmmm) and hemisphere.
		static string Coordinate(double value, int degdigits, string positive, string negative)
		{
			double abs = Math.Abs(value);
			int deg = (int)abs;
			return deg.ToString(new string('0', degdigits), CultureInfo.InvariantCulture) +
				((abs - deg) * 60d).ToString("00.0000", CultureInfo.InvariantCulture) + "," +
				(value < 0 ? negative : positive);
		}

		static string Sentence(string body)
		{
			int sum = 0;
			foreach (char c in body)
			{
				sum ^= c;
			}
			return "$" + body + "*" + sum.ToString("X2") + "\r\n";
		}
	}
}
