/*
 * Plain data holders for a GPS mapping program: cached bitmaps, saved settings, GPS fixes, maps
 * and the points that tie geographic coordinates to pixels, rooms, users, trip statistics and
 * track samples. The structs and classes carry no behaviour beyond field storage and one
 * constructor. Inet is the only working code: it sends HTTP GET requests built from one static
 * base address and returns the body as text or bytes, turning any failure into a sentinel value.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Net;

namespace gps
{
	public class BMPImage
	{
		public Bitmap bmp;
		public int lastaccesstime;
		public bool bLoadRequired;

		/// <summary>
		/// Starts the entry with no bitmap, a zero access time and no load pending.
		/// </summary>
		public BMPImage()
		{
			bmp = null;
			lastaccesstime = 0;
			bLoadRequired = false;
		}
	}


	public class ProgData
	{
		public int LastMap;
		public bool ViewCoordinates;
		public bool ViewSpeed;
		public bool ViewDateTime;
		public bool ViewScrollBars;
		public bool ShowCalibratePoints;
		public bool CenterMap;
		public bool GPSEnabled;

		public int LastPath;
		public bool PathShow;

		public int ComPort;
		public int BaudRate;
	}


	public class GPSData
	{
		public bool Status;
		public DateTime TimeGPS;
		public DateTime TimeLocal;
		public float Longitude;
		public string LongitudeString;
		public float Latitude;
		public string LatitudeString;
		public float Altitude;
		public float Speed;
		public float Course;
	}


	/// <summary>
	/// Pairs a longitude/latitude with a pixel position X/Y on a map image.
	/// </summary>
	public struct CPoint
    {
        public float Longitude;
        public float Latitude;
		public int X;
		public int Y;
    }


    public struct Map
    {
        public int MapCode;
        public string MapName;
        public int MapPartsX;
        public int MapPartsY;
		public int MapPartResX;
		public int MapPartResY;
		public int MapLastPosX;
		public int MapLastPosY;
		public int MapLastZoomLevel;
		public int MapMaxZoomLevel;
		/// <summary>
		/// Kept separately from the length of cpoints, so code that sets one must keep the other in
		/// step.
		/// </summary>
		public int NumCPoints;
		public CPoint[] cpoints;
		public string[,] partfilenames;
	}

	public struct PointMy
	{
		public int X;
		public int Y;
    }

	public struct Room
    {
        public int Code;
        public string Name;
        public string Password;
		public int NumUsers;
    }

    public struct Stats
    {
		public DateTime TimeStart;
		public TimeSpan TimeIntervalTotal;
		public TimeSpan TimeIntervalMotion;
		public TimeSpan TimeIntervalStop;
		public TimeSpan TimeIntervalNoSignal;

		public float MaximumSpeed;
		public float AverageSpeed;
		public float AverageSpeedMotion;

		public TimeSpan Accel0100;
		public TimeSpan Accel080;
		public TimeSpan Accel060;
		public TimeSpan Accel030;

		public double Distance;
	}


	public class Inet
	{
		/// <summary>
		/// Static, so changing it redirects every later Get and GetFile call.
		/// </summary>
		public static string m_ServerAddress = "http://www.zalrevo.example/";

		/// <summary>
		/// Appends getstring to the base address unencoded and reads the whole body as text. Any
		/// exception, including the WebException that GetResponse throws for an error status,
		/// returns the literal "ERROR".
		/// </summary>
		public static string Get(string getstring)
		{
			HttpWebResponse response = null;
		    try
		    {
				HttpWebRequest request  = (HttpWebRequest)WebRequest.Create(m_ServerAddress + getstring);
                response = (HttpWebResponse)request.GetResponse();
                Stream responsestream = response.GetResponseStream();
                StreamReader streamreader = new StreamReader(responsestream);
                string responsestring = streamreader.ReadToEnd();

                response.Close();
                streamreader.Close();
                responsestream.Close();

                return responsestring;
		    }
		    catch
			{
				// closing the response closes its stream and frees the connection
				if (response != null)
				{
					response.Close();
				}
				return "ERROR";
			}
		}

        /// <summary>
        /// Same request path as Get, but returns raw bytes, or null on any failure.
        /// </summary>
        public static byte[] GetFile(string getstring)
        {
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_ServerAddress + getstring);
                response = (HttpWebResponse)request.GetResponse();
                Stream responsestream = response.GetResponseStream();
                BinaryReader streamreader = new BinaryReader(responsestream);
                // ReadBytes stops at the end of the stream, so a 1,200-byte file yields a
                // 1,200-byte array, while a 600,000-byte file yields only its first 500,000 bytes.
                byte[] responsestring = streamreader.ReadBytes(500000);

                response.Close();
                streamreader.Close();
                responsestream.Close();

                return responsestring;
            }
            catch
            {
                if (response != null)
                {
                    response.Close();
                }
                return null;
            }
        }
	}

    public struct Track
    {
		public DateTime Time;
		public float Longitude;
		public float Latitude;
		public float Altitude;
		public float Speed;
		public float Course;
    }

	public struct User
    {
        public int Code;
        public string Login;
		public float Latitude;
		public float Longitude;
        public float Altitude;
        public float Distance;
    }
}
