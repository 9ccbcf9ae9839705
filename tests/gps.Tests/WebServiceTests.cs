/*
 * Runs FormMain against the web service process started by Server and checks what goes over it. On
 * first start the default map is made from its centre tile, and at the edges the map grows and
 * downloads its new tiles. The tests also cover zoom levels, registration and login replies, the
 * show-my-position setting and the exchange of positions with other users. Server.Get makes
 * requests as another device would, to register users and to post or read positions. Page replaces
 * the service for a while with one fixed HTTP reply. Two tests switch the thread culture to de-DE
 * and restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace gps.Tests
{
	public class WebServiceTests
	{
		static Map[] Maps(FormMain f)
		{
			return UI.Get<Map[]>(f, "map");
		}

		[Fact]
		public void FirstStartMakesTheDefaultMapFromItsCentreTile()
		{
			UI.Clean();
			using (new Server())
			{
				// A clean start raises two boxes in this order, and the second is refused with No.
				FormMain f = UI.Start(UI.Box("Creating new default map."), UI.Box("find your attached GPS receiver", DialogResult.No));
				try
				{
					Map m = Maps(f)[0];
					Assert.Equal(3, m.MapPartsX);
					Assert.True(File.Exists(UI.AppPath + "_maps/1/5/" + m.partfilenames[1, 1]));
					// The centre at the tile's middle pixel, its top-left corner 200 pixels from it.
					Assert.Equal(new[] { 600, 600, 400, 400 }, new[] { m.cpoints[0].X, m.cpoints[0].Y, m.cpoints[1].X, m.cpoints[1].Y });
					Assert.Equal(60.032978, m.cpoints[0].Latitude, 4);
					Assert.Equal(30.42069, m.cpoints[0].Longitude, 4);
					// At zoom 5 a pixel spans 360 / (256 × 32) = 0.0439 degrees of longitude, so
					// 200 pixels west is 8.79 degrees less. Latitude uses that span times 0.49950,
					// the cosine of about 60.03 degrees.
					Assert.Equal(30.42069 - 200 * 360 / (256 * 32.0), m.cpoints[1].Longitude, 3);
					Assert.Equal(60.032978 + 200 * 360 / (256 * 32.0) * 0.49950, m.cpoints[1].Latitude, 3);
				}
				finally
				{
					UI.Exit(f);
				}
			}
		}

		[Fact]
		public void ScrollingToAnEdgeGrowsTheMapAndDownloadsItsNewParts()
		{
			UI.Prepare();
			using (new Server())
			{
				FormMain f = UI.Start();
				try
				{
					HScrollBar h = UI.Get<HScrollBar>(f, "hScrollBar");
					// A drag moves the map with the pen; a tap re-centres it on the tapped point.
					UI.Drag(f, 100, 100, 150, 100);
					// The 240-pixel view starts at 600 − 120 = 480, and dragging 50 pixels right
					// moves it to 430. A tap at x 20 centres that point: 430 + 20 − 120 = 330.
					Assert.Equal(480 - 50, h.Value);
					UI.Tap(f, 20, 100);
					Assert.Equal(430 - 100, h.Value);

					// A quick drag past the left edge adds five columns; the view stays on the same place, now column 5.
					UI.Drag(f, 0, 100, 400, 100);
					Map m = Maps(f)[0];
					// Five 400-pixel columns added on the left shift every x by 2000. The centre
					// point 600 becomes 2600, and the scroll 330 becomes 2330.
					Assert.Equal(8, m.MapPartsX);
					Assert.Equal(2600, m.cpoints[0].X);
					Assert.Equal(330 + 2000, h.Value);
					// The new column's tiles arrive later from the service, so the test waits for
					// the column 5, row 1 name to change from null and then checks that the file
					// is on disk.
					Assert.True(UI.Wait(() => Maps(f)[0].partfilenames[5, 1] != "null"));
					Assert.True(File.Exists(UI.AppPath + "_maps/1/5/" + Maps(f)[0].partfilenames[5, 1]));

					// A tap at the top, near its edge, adds two rows.
					UI.Get<VScrollBar>(f, "vScrollBar").Value = 50;
					// With the bar at 50, a tap at y 2 centres y 52. Its view top, 52 − 134, would
					// lie above the map, so two rows are expected to be added.
					UI.Tap(f, 120, 2);
					Assert.Equal(5, Maps(f)[0].MapPartsY);
				}
				finally
				{
					UI.Exit(f);
				}
			}
		}

		[Fact]
		public void ZoomInAddsTheNextLevelsMapAndZoomOutReturns()
		{
			UI.Prepare();
			using (new Server())
			{
				// where the decimal separator is a comma
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				FormMain f = UI.Start();
				try
				{
					UI.Click(f, "Map", "Zoom In");
					// Zoom In adds a second map at level 6 and fetches its centre tile into
					// _maps/1/6. Its corner is 200 × 360 / (256 × 64) = 4.39 degrees west, half
					// the zoom 5 span.
					Assert.Equal(2, Maps(f).Length);
					Map m = Maps(f)[1];
					Assert.Equal(6, m.MapLastZoomLevel);
					Assert.True(File.Exists(UI.AppPath + "_maps/1/6/" + m.partfilenames[1, 1]));
					Assert.Equal(30.42069 - 200 * 360 / (256 * 64.0), m.cpoints[1].Longitude, 3);

					UI.Click(f, "Map", "Zoom Out");
					// Zoom Out uses the maps already there and makes no third one.
					Assert.Equal(2, Maps(f).Length);
					Assert.Equal(1, UI.Get<int>(f, "m_CurrMap"));
				}
				finally
				{
					Thread.CurrentThread.CurrentCulture = culture;
					UI.Exit(f);
				}
			}
		}

		[Fact]
		public void EachRegistrationReplyLeadsToItsMessage()
		{
			UI.Prepare();
			using (new Server())
			{
				FormMain f = UI.Start();
				try
				{
					UI.Click(f, "Start", "Login/Register...", UI.Dialog<FormLogin>(d =>
					{
						// After a successful registration the login dialog is expected to hold the
						// new login and password.
						Register(d, "anna", "a@example.com", "Registration successful.");
						Assert.Equal("anna", d.tbLogin.Text);
						Assert.Equal("secret", d.tbPassword.Text);
						Register(d, "anna", "a@example.com", "already registered");
						Register(d, "boris", "b@example.com", "cannot create additional accounts");
						// Each later attempt is answered with the message box its reply is
						// expected to raise.
						Register(d, "boris", "", "Please enter your login, password and E-Mail");
						// a page in place of the service's answer, as from a proxy
						using (new Page("HTTP/1.0 200 OK\r\n\r\n<html>Service unavailable</html>"))
							Register(d, "boris", "b@example.com", "Registration error.");
					}, "Cancel"));
				}
				finally
				{
					UI.Exit(f);
				}
			}
		}

		// Register in FormLogin, filled in FormRegister; a refused registration leaves it open.
		static void Register(FormLogin d, string login, string email, string message)
		{
			// The inner Answer handles the box that the Register click raises. If the registration
			// form is still open, with DialogResult None, Cancel closes it so that the outer
			// answer can finish.
			UI.Answer(() => UI.Button(d, "Register").PerformClick(), UI.Dialog<FormRegister>(r =>
			{
				r.tbLogin.Text = login;
				r.tbPassword.Text = "secret";
				UI.Get<TextBox>(r, "tbEMail").Text = email;
				UI.Answer(() => UI.Button(r, "Register").PerformClick(), UI.Box(message));
				if (r.DialogResult == DialogResult.None)
					UI.Button(r, "Cancel").PerformClick();
			}, null));
		}

		[Fact]
		public void LoginLogoutAndAutomaticLoginAtTheNextStart()
		{
			UI.Prepare();
			using (Server server = new Server())
			{
				// The password holds &, = and +, and escaping it keeps those characters inside the
				// value of p.
				Assert.Equal("1", server.Get("a=r&l=anna&p=" + Uri.EscapeDataString("s&c=+t") + "&e=a@example.com&n=&c=&cn=&d=device1"));
				FormMain f = UI.Start();
				MenuItem login = UI.Item(f, "Start", "Login/Register...");
				// While the Page answers, the login reply is not the service's, and the program
				// shows it as a connection problem.
				using (new Page("HTTP/1.0 200 OK\r\n\r\n<html>Service unavailable</html>"))
					UI.Click(f, "Start", "Login/Register...", UI.Dialog<FormLogin>(d => d.tbLogin.Text = "anna", "Login"),
						UI.Box("Cannot login. Please check your internet connection."));
				// A wrong password brings a box and then the login dialog again, answered in that
				// order; the second try, with automatic login, succeeds.
				UI.Click(f, "Start", "Login/Register...",
					UI.Dialog<FormLogin>(d => { d.tbLogin.Text = "anna"; d.tbPassword.Text = "wrong"; }, "Login"),
					UI.Box("Cannot login. Invalid login and/or password."),
					UI.Dialog<FormLogin>(d => { d.tbLogin.Text = "anna"; d.tbPassword.Text = "s&c=+t"; d.cbAutoLogin.Checked = true; }, "Login"));
				Assert.Equal(1, FormMain.m_CustomerCode);
				Assert.Equal("Zalrevo (anna)", f.Text);
				// Once logged in, the menu item reads Logout and the title carries the login.
				Assert.Equal("Logout", login.Text);

				UI.Click(f, "Start", "Logout");
				Assert.Equal(0, FormMain.m_CustomerCode);
				Assert.Equal("Zalrevo", f.Text);
				UI.Click(f, "Start", "Login/Register...", UI.Dialog<FormLogin>(d =>
				{
					// Logout clears automatic login, so the dialog opens with it unchecked.
					Assert.False(d.cbAutoLogin.Checked);
					d.tbLogin.Text = "anna";
					d.tbPassword.Text = "s&c=+t";
					d.cbAutoLogin.Checked = true;
				}, "Login"));
				UI.Exit(f);
				// not kept as it is typed
				Assert.DoesNotContain("s&c=+t", (string)Registry.CurrentUser.OpenSubKey("Software\\Zalrevo").GetValue("CustomerPassword"));

				// m_CustomerCode is static and survives Exit, so it is cleared to show that the
				// next start logs in again from the saved settings.
				FormMain.m_CustomerCode = 0;
				f = UI.Start();
				Assert.Equal(1, FormMain.m_CustomerCode);
				Assert.Equal("Zalrevo (anna)", f.Text);
				UI.Exit(f);
			}
		}

		[Fact]
		public void ShowMyPositionToNeedsALogin()
		{
			UI.Prepare();
			using (Server server = new Server())
			{
				server.Get("a=r&l=anna&p=secret&e=a@example.com&n=&c=&cn=&d=device1");
				FormMain f = UI.Start();
				try
				{
					// Without a login the change is refused with a box, and m_ShowMyPosTo stays 0.
					UI.Click(f, "Start", "Settings > GPS...", UI.Dialog<FormOptionsGPS>(d => d.cbShowMyPosTo.SelectedIndex = 2, "OK"),
						UI.Box("Cannot update show to parameters."));
					Assert.Equal(0, UI.Get<int>(f, "m_ShowMyPosTo"));

					UI.Click(f, "Start", "Login/Register...", UI.Dialog<FormLogin>(d => { d.tbLogin.Text = "anna"; d.tbPassword.Text = "secret"; }, "Login"));
					// Before the change the a=g&r=1 list holds anna; after index 2 is chosen it
					// returns 0.
					Assert.StartsWith("1\r\nanna\r\n", server.Get("a=g&r=1"));
					UI.Click(f, "Start", "Settings > GPS...", UI.Dialog<FormOptionsGPS>(d => d.cbShowMyPosTo.SelectedIndex = 2, "OK"));
					Assert.Equal(2, UI.Get<int>(f, "m_ShowMyPosTo"));
					Assert.Equal("0", server.Get("a=g&r=1"));
				}
				finally
				{
					UI.Exit(f);
				}
			}
		}

		[Fact]
		public void PositionsAreSharedAndOtherUsersDrawnWithTheirDistance()
		{
			UI.Prepare(3);
			// Send and receive intervals of 1, with automatic login from anna's saved credentials,
			// start the position exchange soon after the form opens.
			UI.Setting("GPSSendInterval", 1);
			UI.Setting("GPSReceiveInterval", 1);
			UI.Setting("AutoLogin", 1);
			UI.Setting("CustomerLogin", "anna");
			UI.Setting("CustomerPassword", "secret");
			using (Server server = new Server())
			using (new Receiver(3, 60.032978, 30.42069))
			{
				server.Get("a=r&l=anna&p=secret&e=a@example.com&n=&c=&cn=&d=device1");
				server.Get("a=r&l=boris&p=pw&e=b@example.com&n=&c=&cn=&d=device2");
				server.Get("a=p&c=2&x=60.04&y=30.44&z=5");
				// where the decimal separator is a comma
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				FormMain f = UI.Start();
				try
				{
					// The wait expects two users and boris's Distance moved off −1, once his
					// hand-posted position has arrived.
					Assert.True(UI.Wait(() => FormMain.users.Count == 2 && ((User)FormMain.users[1]).Distance != -1));
					User boris = (User)FormMain.users[1];
					Assert.Equal("boris", boris.Login);
					// 0.007022 degrees north and 0.01931 east at latitude 60: 1326 m, less as anna
					// drives towards him.
					Assert.InRange(boris.Distance, 1200, 1327);
					// anna's own position went out, so the service's list starts with her
					// latitude.
					Assert.StartsWith("1\r\nanna\r\n60.03", server.Get("a=g&r=1"));

					// The service out of reach for a while: the failed requests are shown, each in a box on
					// its own thread, and then positions go both ways again.
					string address = Inet.m_ServerAddress;
					// Requests go to port 9, the address Clean also sets while the service is out
					// of reach, so sending and receiving fail.
					Inet.m_ServerAddress = "http://127.0.0.1:9/";
					List<string> errors = new List<string>();
					Assert.True(UI.Wait(() =>
					{
						int open = 0;
						foreach (Form box in UI.OpenForms())
						{
							string message = UI.Message(box);
							if (message != null && box.IsHandleCreated)
							{
								open++;
								if (!errors.Contains(message))
									errors.Add(message);
								// The boxes run on their own threads, so each one is closed with
								// BeginInvoke on its own thread.
								box.BeginInvoke(new MethodInvoker(() => box.DialogResult = DialogResult.OK));
							}
						}
						// Once both error texts have been seen, the address is restored; the wait
						// ends when no error box remains open.
						if (errors.Count == 2)
							Inet.m_ServerAddress = address;
						return errors.Count == 2 && open == 0;
					}));
					Assert.Contains("Inet response error while sending data", errors);
					string anna = server.Get("a=g&r=1");
					// The service's record of anna changes once sending resumes, and a new
					// position posted for boris then reaches users[1].
					Assert.True(UI.Wait(() => server.Get("a=g&r=1") != anna));
					server.Get("a=p&c=2&x=60.05&y=30.44&z=5");
					Assert.True(UI.Wait(() => ((User)FormMain.users[1]).Latitude == 60.05f));

					// Both stand near the map's middle, drawn in black with boris's name.
					Rectangle middle = new Rectangle(110, 110, 40, 30);
					Assert.True(UI.Wait(() => UI.Drawn(f, Color.Black, middle)));
					// View > Users turns the users' drawing off, so the black in the middle is
					// expected to disappear.
					UI.Click(f, "Map", "View > Users");
					Assert.True(UI.Wait(() => !UI.Drawn(f, Color.Black, middle)));
				}
				finally
				{
					Thread.CurrentThread.CurrentCulture = culture;
					UI.Exit(f);
				}
			}
		}
	}
}
