/*
 * Starts FormMain on prepared settings without a receiver and checks its menus and the restored
 * scroll position. It also checks the General settings dialog, covering units and arrow keys, and
 * that Exit saves the view for the next start. Texts lists menu texts in their order, and Key
 * delivers a key down the path Windows Forms uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace gps.Tests
{
	public class StartTests
	{
		static List<string> Texts(Menu.MenuItemCollection items)
		{
			List<string> texts = new List<string>();
			foreach (MenuItem m in items)
				texts.Add(m.Text);
			return texts;
		}

		[Fact]
		public void StartOpensTheMapWindowWithItsMenusAndRestoresTheMap()
		{
			UI.Prepare();
			FormMain f = UI.Start();
			try
			{
				Assert.Equal(new[] { "Start", "Map" }, Texts(f.mainMenu.MenuItems));
				Assert.Equal(new[] { "Login/Register...", "-", "Settings", "-", "About...", "-", "Exit" },
					Texts(UI.Find(f.mainMenu.MenuItems, "Start").MenuItems));
				Assert.Equal(new[] { "Track", "-", "GPS Centered", "-", "View", "-", "Zoom In", "Zoom Out" },
					Texts(UI.Find(f.mainMenu.MenuItems, "Map").MenuItems));
				Assert.Equal(new[] { "Coordinates", "Speed", "Scroll Bars", "-", "Users" },
					Texts(UI.Item(f, "Map", "View").MenuItems));
				Assert.Equal(3, UI.Get<Map[]>(f, "map")[0].MapPartsX);
				// The map is 3 × 400 = 1200 pixels wide with its centre at 600; the start puts
				// that centre in the middle of a view as wide as the primary screen.
				Assert.Equal(600 - Screen.PrimaryScreen.Bounds.Width / 2, UI.Get<HScrollBar>(f, "hScrollBar").Value);
			}
			finally
			{
				UI.Exit(f);
			}
		}

		// A key as Windows Forms hands it on: first as a dialog key, then to the window if not taken.
		static void Key(Form f, Keys k)
		{
			// WndProc is protected, so it is reached through reflection with the same message.
			Message m = Message.Create(f.Handle, 0x100, (IntPtr)(int)k, IntPtr.Zero);	// WM_KEYDOWN
			if (!f.PreProcessMessage(ref m))
				UI.Call(f, "WndProc", m);
		}

		[Fact]
		public void SettingsGeneralSetsUnitsAndArrowKeys()
		{
			UI.Prepare();
			FormMain f = UI.Start();
			try
			{
				UI.Click(f, "Start", "Settings > General...", UI.Dialog<FormOptionsGeneral>(d =>
				{
					Assert.Equal(0, d.cbMeteringSystem.SelectedIndex);
					Assert.False(d.cbButtons.Checked);
					d.cbMeteringSystem.SelectedIndex = 1;
					d.cbButtons.Checked = true;
				}, "OK"));
				Assert.Equal(1, FormMain.m_MeteringSystem);

				// Shown and focused, as Application.Run leaves it, the form has the arrows taken as dialog keys.
				f.Show();
				HScrollBar h = UI.Get<HScrollBar>(f, "hScrollBar");
				int x = h.Value, max = h.Maximum;
				Key(f, Keys.Left);
				// A Left arrow scrolls by half the bar's LargeChange and turns GPS Centered off.
				Assert.Equal(x - h.LargeChange / 2, h.Value);
				Assert.False(UI.Item(f, "Map", "GPS Centered").Checked);
				// past the left edge the map grows
				h.Value = 50;
				Key(f, Keys.Left);
				// From 50 the step would cross zero, and the test expects the map to widen
				// instead, raising Maximum.
				Assert.True(h.Maximum > max);

				// Cancel discards the dialog's change, so the units stay imperial.
				UI.Click(f, "Start", "Settings > General...", UI.Dialog<FormOptionsGeneral>(d => d.cbMeteringSystem.SelectedIndex = 0, "Cancel"));
				Assert.Equal(1, FormMain.m_MeteringSystem);
			}
			finally
			{
				// m_MeteringSystem is static and would otherwise carry into later tests.
				FormMain.m_MeteringSystem = 0;
				UI.Exit(f);
			}
		}

		[Fact]
		public void AboutThenExitSavesWhatTheNextStartRestores()
		{
			UI.Prepare();
			FormMain f = UI.Start();
			// After About's box is answered, the Coordinates view is toggled off and the scroll
			// moved, so the restart can show that both were saved.
			UI.Click(f, "Start", "About...", UI.Box("Zalrevo."));
			UI.Click(f, "Map", "View > Coordinates");
			UI.Get<HScrollBar>(f, "hScrollBar").Value = 300;
			// maps.bin is deleted first so its presence after Exit shows that Exit wrote it.
			File.Delete(UI.AppPath + "maps.bin");
			UI.Exit(f);

			Assert.True(File.Exists(UI.AppPath + "maps.bin"));
			f = UI.Start();
			try
			{
				Assert.False(UI.Item(f, "Map", "View > Coordinates").Checked);
				Assert.Equal(300, UI.Get<HScrollBar>(f, "hScrollBar").Value);
			}
			finally
			{
				UI.Exit(f);
			}
		}
	}
}
