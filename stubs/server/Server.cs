// Web service stand-in: answers the program's GET requests i.aspx?a=... and cache/<tile> on
// http://127.0.0.1:PORT/ (PORT its argument). Accounts and positions live in memory for the
// run; tiles are plain placeholders made on request and kept in the cache folder beside it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace gps.stubs
{
	class Account
	{
		public int Code;
		public string Login;
		public string Password;
		public string Device;
		public int ShowTo = 1;	// 1 Everybody, 2 My Users Only, 3 Nobody
		public string Latitude = "";
		public string Longitude = "";
		public string Altitude = "";
	}

	class Server
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		static readonly List<Account> accounts = new List<Account>();
		static string cache;

		static void Main(string[] args)
		{
			cache = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache");
			Directory.CreateDirectory(cache);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0], Inv) + "/");
			listener.Start();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				byte[] body;
				string path = context.Request.Url.AbsolutePath;
				if (path.StartsWith("/cache/"))
				{
					string file = Path.Combine(cache, Path.GetFileName(Uri.UnescapeDataString(path.Substring(7))));
					body = File.Exists(file) ? File.ReadAllBytes(file) : null;
				}
				else
				{
					string answer;
					try
					{
						answer = Answer(HttpUtility.ParseQueryString(context.Request.Url.Query));
					}
					catch (Exception)
					{
						answer = "0";
					}
					body = Encoding.ASCII.GetBytes(answer);
				}
				if (body == null)
				{
					context.Response.StatusCode = 404;
					body = new byte[0];
				}
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		static string Answer(NameValueCollection q)
		{
			Account a;
			switch (q["a"])
			{
				case "r":
					if (Find(q["l"]) != null)
						return "ALREADY";
					foreach (Account other in accounts)
						if (other.Device == (q["d"] ?? ""))
							return "ID";
					if (Empty(q["l"]) || Empty(q["p"]) || Empty(q["e"]))
						return "0";
					a = new Account();
					a.Code = accounts.Count + 1;
					a.Login = q["l"];
					a.Password = q["p"];
					a.Device = q["d"] ?? "";
					accounts.Add(a);
					return a.Code.ToString(Inv);
				case "l":
					a = Find(q["l"]);
					return a != null && a.Password == q["p"] ? a.Code.ToString(Inv) : "0";
				case "p":
					a = ByCode(q["c"]);
					if (a == null)
						return "0";
					a.Latitude = Number(q["x"]).ToString(Inv);
					a.Longitude = Number(q["y"]).ToString(Inv);
					a.Altitude = Number(q["z"]).ToString(Inv);
					return "1";
				case "st":
					a = ByCode(q["c"]);
					if (a == null)
						return "0";
					a.ShowTo = int.Parse(q["s"], Inv);
					return "1";
				case "g":
					// Every account is in room 1; rooms are joined only from the chat, and so are one's
					// own users: there are none, so My Users Only is left out as Nobody is.
					StringBuilder sb = new StringBuilder();
					if (q["r"] == "1")
						foreach (Account user in accounts)
							if (user.ShowTo == 1)
								sb.Append(user.Code + "\r\n" + user.Login + "\r\n" + user.Latitude + "\r\n" + user.Longitude + "\r\n" + user.Altitude + "\r\n");
					return sb.Length > 0 ? sb.ToString() : "0";
				case "gm":
					return Tile(Number(q["lat"]), Number(q["lon"]), int.Parse(q["w"], Inv), int.Parse(q["h"], Inv),
						int.Parse(q["z"], Inv), int.Parse(q["ph"], Inv), int.Parse(q["pv"], Inv));
				default:
					return "0";
			}
		}

		/// <summary>
		/// Makes the w x h tile whose centre lies ph tiles east and pv tiles south of (lat, lon)
		/// and returns its file name: zoom, centre, top-left corner and size.
		/// </summary>
		static string Tile(double lat, double lon, int w, int h, int zoom, int ph, int pv)
		{
			double lonPerPixel = 360d / (256d * Math.Pow(2, zoom));
			double latPerPixel = lonPerPixel * Math.Cos(lat * Math.PI / 180d);
			double clat = lat - pv * h * latPerPixel;
			double clon = lon + ph * w * lonPerPixel;
			string name = string.Format(Inv, "{0}_{1:0.######}_{2:0.######}_{3:0.######}_{4:0.######}_{5}x{6}.png",
				zoom, clat, clon, clat + h / 2 * latPerPixel, clon - w / 2 * lonPerPixel, w, h);
			using (Bitmap bmp = new Bitmap(w, h))
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font(FontFamily.GenericSansSerif, 9))
			{
				g.Clear(Color.White);
				g.DrawRectangle(Pens.LightGray, 0, 0, w - 1, h - 1);
				g.DrawString(string.Format(Inv, "{0:0.####}, {1:0.####}", clat, clon), font, Brushes.Gray, w / 2, h / 2);
				bmp.Save(Path.Combine(cache, name), ImageFormat.Png);
			}
			return name;
		}

		static Account Find(string login)
		{
			foreach (Account a in accounts)
				if (a.Login == login)
					return a;
			return null;
		}

		static Account ByCode(string code)
		{
			foreach (Account a in accounts)
				if (a.Code.ToString(Inv) == code)
					return a;
			return null;
		}

		static bool Empty(string s)
		{
			return s == null || s == "";
		}

		static double Number(string s)
		{
			return double.Parse(s, Inv);
		}
	}
}
