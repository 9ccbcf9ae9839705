/*
 * Runs FormMain with a receiver process on COM3 and checks what reception changes. The GPS
 * settings dialog opens and closes the port, the G mark turns yellow and then green, and the
 * coordinates and scroll bars follow the position. The map grows when the position passes its
 * edge, and View items and speed taps take effect. Each test prepares settings and a 3x3 map with
 * UI.Prepare and builds the form while the receiver runs. It then closes the form through UI.Exit
 * in finally, which stops the form's timer before the next test starts.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace gps.Tests
{
	public class ReceptionTests
	{
		// Where MyPaint writes the G mark and the coordinates on the 240x268 map.
		static readonly Rectangle GMark = new Rectangle(6, 224, 14, 16);
		static readonly Rectangle Coordinates = new Rectangle(6, 6, 200, 16);

		[Fact]
		public void SettingsGpsFindsTheReceiverMissesAnEmptyPortAndCloses()
		{
			// Prepare with no port leaves GPS off, so the dialog opens on Auto with the box
			// unchecked.
			UI.Prepare();
			using (new Receiver(3, 60.032978, 30.42069))
			{
				FormMain f = UI.Start();
				GPSLib gl = UI.Get<GPSLib>(f, "gl");
				try
				{
					UI.Click(f, "Start", "Settings > GPS...", UI.Dialog<FormOptionsGPS>(d =>
					{
						Assert.Equal("Auto", d.cbComPort.Text);
						Assert.False(d.cbGPSEnabled.Checked);
						d.cbGPSEnabled.Checked = true;
					}, "OK"));
					// Enabling with the Auto port finds COM3 and stores it in m_ComPort.
					Assert.True(gl.PortOpened);
					Assert.Equal(3, UI.Get<int>(f, "m_ComPort"));

					// Port 5 has nothing on it, so the program shows the not-found box and turns
					// GPS off again.
					UI.Click(f, "Start", "Settings > GPS...", UI.Dialog<FormOptionsGPS>(d =>
					{
						d.cbComPort.Text = "5";
						d.cbBaudRate.Text = "4800";
					}, "OK"), UI.Box("Cannot find GPS receiver."));
					Assert.False(gl.PortOpened);
					Assert.False(UI.Get<bool>(f, "m_GPSEnabled"));

					UI.Click(f, "Start", "Settings > GPS...", UI.Dialog<FormOptionsGPS>(d =>
					{
						d.cbComPort.Text = "3";
						d.cbBaudRate.Text = "Auto";
						d.cbGPSEnabled.Checked = true;
					}, "OK"));
					Assert.True(gl.PortOpened);

					// Unchecking the box closes the port and clears m_GPSEnabled.
					UI.Click(f, "Start", "Settings > GPS...", UI.Dialog<FormOptionsGPS>(d => d.cbGPSEnabled.Checked = false, "OK"));
					Assert.False(gl.PortOpened);
					Assert.False(UI.Get<bool>(f, "m_GPSEnabled"));
				}
				finally
				{
					UI.Exit(f);
				}
			}
		}

		[Fact]
		public void ReceptionShowsTheMarkAndPositionAndTheMapFollows()
		{
			// The receiver is started with noFix 4, and the test expects the G mark drawn first in
			// yellow and later in green.
			UI.Prepare(3);
			using (new Receiver(3, 60.032978, 30.42069, 4))
			{
				FormMain f = UI.Start();
				try
				{
					HScrollBar h = UI.Get<HScrollBar>(f, "hScrollBar");
					Assert.True(UI.Wait(() => UI.Drawn(f, Color.Yellow, GMark)));
					Assert.True(UI.Wait(() => UI.Drawn(f, Color.Green, GMark)));
					Assert.StartsWith("60°01.9", FormMain.gpsData.LatitudeString);
					Assert.True(UI.Drawn(f, Color.Black, Coordinates));
					// The receiver sits on the map's centre coordinates, so the position is pixel
					// 600,600 of the 1200-pixel map, give or take rounding. The bar puts the
					// view's left edge 120 pixels before it, half of the 240-pixel view.
					Point p = UI.Get<Point>(f, "currpos");
					Assert.InRange(p.X, 599, 601);
					Assert.InRange(p.Y, 599, 601);
					Assert.Equal(p.X - 120, h.Value);

					// While GPS Centered is on, a scroll away is undone on a later update,
					// bringing the bar back to p.X − 120.
					h.Value = 300;
					Assert.True(UI.Wait(() => h.Value == p.X - 120));
				}
				finally
				{
					UI.Exit(f);
				}
			}
		}

		[Fact]
		public void CentredMapGrowsWhenThePositionPassesItsEdge()
		{
			UI.Prepare(3);
			// 500 pixels north of the map's centre at zoom 5, above the view's reach.
			using (new Receiver(3, 60.032978 + 500 * 0.0219375, 30.42069))
			{
				FormMain f = UI.Start();
				try
				{
					// Centring needs the view's top at y − 134, half the 268-pixel height; for y
					// near 100 that lies above the map, so two rows are added to make five. The
					// vertical bar then follows the shifted position.
					Assert.True(UI.Wait(() => UI.Get<Map[]>(f, "map")[0].MapPartsY == 5));
					Assert.True(UI.Wait(() => UI.Get<VScrollBar>(f, "vScrollBar").Value == UI.Get<Point>(f, "currpos").Y - 134));
				}
				finally
				{
					UI.Exit(f);
				}
			}
		}

		[Fact]
		public void ViewItemsHideTheirPartsAndSpeedTapsCycle()
		{
			UI.Prepare(3);
			using (new Receiver(3, 60.032978, 30.42069))
			{
				FormMain f = UI.Start();
				try
				{
					Assert.True(UI.Wait(() => UI.Drawn(f, Color.Black, Coordinates)));
					UI.Click(f, "Map", "View > Coordinates");
					Assert.True(UI.Wait(() => !UI.Drawn(f, Color.Black, Coordinates)));

					UI.Click(f, "Map", "View > Scroll Bars");
					Assert.False(UI.Get<HScrollBar>(f, "hScrollBar").Visible);

					// Taps at 160,232 step SpeedInfo: one tap gives 1 and two more give 0 again,
					// so it cycles through three values.
					UI.Tap(f, 160, 232);
					Assert.Equal(1, UI.Get<int>(f, "SpeedInfo"));
					UI.Tap(f, 160, 232);
					UI.Tap(f, 160, 232);
					Assert.Equal(0, UI.Get<int>(f, "SpeedInfo"));

					// The click toggles GPS Centered off, so the scroll is left alone; this Wait
					// is expected to run its full ten seconds with the bar still at 300.
					UI.Click(f, "Map", "GPS Centered");
					HScrollBar h = UI.Get<HScrollBar>(f, "hScrollBar");
					h.Value = 300;
					Assert.False(UI.Wait(() => h.Value != 300));
				}
				finally
				{
					UI.Exit(f);
				}
			}
		}
	}
}
