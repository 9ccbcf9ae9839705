/*
 * Checks GPSLib's NMEA decoding and unit helpers on sentences built here with valid checksums, and
 * its port search against a receiver process on COM3. Decode fills the GPSData it is given and
 * returns whether it took the sentence. Open scans ports and then updates the static
 * GPSLib.GPSData in the background, so the last test polls that field.
 */
using System;
using Xunit;

namespace gps.Tests
{
	public class GPSLibTests
	{
		/// <summary>
		/// Builds a sentence with its NMEA checksum: the XOR of every character of the body,
		/// written as two upper-case hex digits; a body of "A" alone gives "$A*41".
		/// </summary>
		static string Sentence(string body)
		{
			int sum = 0;
			foreach (char c in body)
				sum ^= c;
			return "$" + body + "*" + sum.ToString("X2");
		}

		[Fact]
		public void GoodRmcAndGgaPairGivesTheFix()
		{
			GPSData d = new GPSData();
			// RMC brings time, date, position, speed and course, and GGA adds the altitude.
			// 4807.038,S is 48 degrees and 7.038 minutes, 48 + 7.038 / 60 = 48.1173, negated for
			// south; W negates the longitude in the same way.
			Assert.True(GPSLib.Decode(Sentence("GPRMC,123519,A,4807.038,S,01131.000,W,022.4,084.4,231226,003.1,W"), d));
			Assert.True(GPSLib.Decode(Sentence("GPGGA,123520,4807.038,S,01131.000,W,1,08,0.9,545.4,M,46.9,M,,"), d));

			Assert.True(d.Status);
			Assert.Equal(-48.1173, d.Latitude, 4);
			Assert.Equal(-11.516667, d.Longitude, 4);
			Assert.Equal("48°07.038'S", d.LatitudeString);
			Assert.Equal("11°31.000'W", d.LongitudeString);
			// Speed arrives in knots and is expected in km/h: 22.4 × 1.852 = 41.485.
			Assert.Equal(22.4 * 1.852, d.Speed, 3);
			Assert.Equal(84.4, d.Course, 3);
			Assert.Equal(545.4, d.Altitude, 3);
			Assert.Equal(new DateTime(2026, 12, 23, 12, 35, 19, DateTimeKind.Utc), d.TimeGPS);
		}

		[Fact]
		public void StandingStillWithNoCourseIsAFixAndStatusVIsNot()
		{
			GPSData d = new GPSData();
			// Course is preset so that the assertion below shows an empty course field resets it
			// to 0 rather than leaving the old value.
			d.Course = 90f;
			Assert.True(GPSLib.Decode(Sentence("GPRMC,123519,A,6001.979,N,03025.241,E,000.0,,141226,,"), d));
			Assert.True(d.Status);
			Assert.Equal(0f, d.Course);
			// Status V still decodes, since Decode returns true, but it drops Status to false.
			Assert.True(GPSLib.Decode(Sentence("GPRMC,123520,V,,,,,,,141226,,"), d));
			Assert.False(d.Status);
		}

		[Fact]
		public void BadChecksumOrOtherSentenceIsIgnored()
		{
			GPSData d = new GPSData();
			string good = Sentence("GPRMC,123519,A,6001.979,N,03025.241,E,021.6,045.0,141226,,");
			// Wrong checksum digits, or a body changed so the checksum no longer matches, make
			// Decode refuse; a GSV sentence is refused as well.
			Assert.False(GPSLib.Decode(good.Substring(0, good.Length - 2) + "00", d));
			Assert.False(GPSLib.Decode(good.Replace("6001", "6101"), d));
			Assert.False(GPSLib.Decode(Sentence("GPGSV,1,1,00"), d));
			// a good checksum but a short date: refused, and nothing of it is kept
			Assert.False(GPSLib.Decode(Sentence("GPRMC,123519,A,6001.979,N,03025.241,E,021.6,045.0,1412,,"), d));
			Assert.False(d.Status);
			Assert.Equal(0f, d.Latitude);
		}

		[Fact]
		public void DistanceOnTheSphere()
		{
			// One degree of longitude on the equator; one degree of latitude anywhere.
			Assert.Equal(111194.9, GPSLib.GPSDistance(0, 0, 1, 0), 0);
			// With precision 0 both values are rounded to whole metres; 111194.9 m a degree
			// matches a sphere of radius 6371 km (6371000 × π / 180).
			Assert.Equal(111194.9, GPSLib.GPSDistance(30.4, 60, 30.4, 61), 0);
			// equal points, where rounding takes the cosine just past 1
			Assert.Equal(0d, GPSLib.GPSDistance(30.4, 7.1801, 30.4, 7.1801));
		}

		[Fact]
		public void DistanceAndSpeedInBothUnitSystems()
		{
			// 500 m stays in metres and 1500 m shows as 1.50 km; imperial gives 500 / 0.3048 =
			// 1640 ft and 2000 / 1609.344 = 1.24 mi, and 100 km/h becomes 100 / 1.609344 = 62.1
			// mph.
			Assert.Equal("500 m", GPSLib.DistanceToString(500, 0));
			Assert.Equal("1.50 km", GPSLib.DistanceToString(1500, 0));
			Assert.Equal("1640 ft", GPSLib.DistanceToString(500, 1));
			Assert.Equal("1.24 mi", GPSLib.DistanceToString(2000, 1));
			Assert.Equal("100.0 km/h", GPSLib.SpeedToString(100f, 0));
			Assert.Equal("62.1 mph", GPSLib.SpeedToString(100f, 1));
		}

		[Fact]
		public void OpenFindsTheReceiverAndReadsItsFix()
		{
			GPSLib gl = new GPSLib();
			using (new Receiver(3, 60.032978, 30.42069))
			{
				// Open with no port given searches the ports and lands on COM3, where the Receiver
				// process writes.
				Assert.True(gl.Open());
				Assert.Equal(3, gl.ComPort);
				Assert.True(gl.PortOpened && gl.ValidNmea);
				// The fix comes from the port later, so the loop waits up to 3 s (30 × 100 ms) for
				// Status.
				for (int i = 0; i < 30 && !GPSLib.GPSData.Status; i++)
					System.Threading.Thread.Sleep(100);
				Assert.True(GPSLib.GPSData.Status);
				Assert.Equal(60.033, GPSLib.GPSData.Latitude, 2);
				Assert.Equal(30.421, GPSLib.GPSData.Longitude, 2);
				// COM5 has nothing on it, so Open fails and leaves the port closed; Close still
				// returns true afterwards.
				Assert.False(gl.Open(5));
				Assert.False(gl.PortOpened);
				Assert.True(gl.Close());
			}
		}
	}
}
