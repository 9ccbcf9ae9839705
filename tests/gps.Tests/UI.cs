using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace gps.Tests
{
	/// <summary>
	/// Drives FormMain as a user does: prepared settings and maps, menu clicks, and answers to the
	/// dialogs and message boxes that open, given in order.
	/// </summary>
	static class UI
	{
		public const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		public static string AppPath
		{
			get { return Path.GetDirectoryName(typeof(FormMain).Assembly.Location) + "/"; }
		}

		/// <summary>
		/// A first start: no settings, maps or logs, nobody logged in, and the web service
		/// unreachable until a test starts its stand-in.
		/// </summary>
		public static void Clean()
		{
			FormMain.m_CustomerCode = 0;
			FormMain.m_MeteringSystem = 0;
			Inet.m_ServerAddress = "http://127.0.0.1:9/";
			Registry.CurrentUser.DeleteSubKeyTree("Software\\Zalrevo", false);
			File.Delete(AppPath + "maps.bin");
			foreach (string dir in new string[] { "_maps", "_logs", "_trks" })
			{
				if (Directory.Exists(AppPath + dir))
					Directory.Delete(AppPath + dir, true);
				Directory.CreateDirectory(AppPath + dir);
			}
		}

		public static void Setting(string name, object value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Zalrevo"))
				key.SetValue(name, value, value is int ? RegistryValueKind.DWord : RegistryValueKind.String);
		}

		/// <summary>
		/// Settings as a saved earlier run leaves them (no first start), automatic login off and the
		/// receiver off or on gpsPort, and a maps.bin with a 3x3 map at zoom 5 whose centre tile is on disk.
		/// </summary>
		public static void Prepare(int gpsPort = 0)
		{
			Clean();
			foreach (string name in new string[] { "GPSEnabled", "AutoLogin", "RememberMe", "MapCalibrateGPS", "MapCalibrateTrack", "MapShowCalibratePoints", "PDAButtonsEnabled" })
				Setting(name, 0);
			if (gpsPort != 0)
			{
				Setting("GPSEnabled", 1);
				Setting("SerialComPort", gpsPort);
				Setting("SerialBaudRate", 4800);
			}
			// Zoom 5: 360 / (256 * 2^5) degrees of longitude a pixel, that times cos(latitude) of latitude.
			string tile = "5_60.032978_30.42069_64.42038_21.63163_400x400.png";
			Directory.CreateDirectory(AppPath + "_maps/1/5");
			using (Bitmap bmp = new Bitmap(400, 400))
				bmp.Save(AppPath + "_maps/1/5/" + tile, System.Drawing.Imaging.ImageFormat.Png);
			List<string> lines = new List<string> { "1", "1", "Default", "3", "3", "400", "400", "600", "600", "5", "5", "2",
				"30.42069", "60.032978", "600", "600", "21.63163", "64.42038", "400", "400" };
			for (int i = 0; i < 9; i++)
				lines.Add(i == 4 ? tile : "null");
			File.WriteAllLines(AppPath + "maps.bin", lines);
		}

		/// <summary>
		/// Builds FormMain as Main does, answering what opens meanwhile.
		/// </summary>
		public static FormMain Start(params Func<Form, bool>[] answers)
		{
			FormMain f = null;
			Answer(() => f = new FormMain(), answers);
			return f;
		}

		/// <summary>
		/// Closes the program through Start > Exit, as a user does.
		/// </summary>
		public static void Exit(FormMain f)
		{
			// The program ends at Exit; in the test process its timer must not tick on, and the
			// answers to its last requests must reach the window while it is there.
			Get<Timer>(f, "timer").Enabled = false;
			Wait(() => !Get<bool>(f, "m_bSendingData") && !Get<bool>(f, "m_bReceivingData"));
			Click(f, "Start", "Exit");
			f.Dispose();
		}

		/// <summary>
		/// Clicks the menu item found by its texts ("Settings > GPS..."), answering what opens meanwhile.
		/// </summary>
		public static void Click(FormMain f, string top, string item, params Func<Form, bool>[] answers)
		{
			MenuItem m = Item(f, top, item);
			Answer(() => m.PerformClick(), answers);
		}

		/// <summary>
		/// The menu item under the main menu's top item, found by its texts ("View > Users").
		/// </summary>
		public static MenuItem Item(FormMain f, string top, string item)
		{
			MenuItem m = Find(f.mainMenu.MenuItems, top);
			foreach (string text in item.Split(new string[] { " > " }, StringSplitOptions.None))
				m = Find(m.MenuItems, text);
			return m;
		}

		public static MenuItem Find(Menu.MenuItemCollection items, string text)
		{
			foreach (MenuItem m in items)
				if (m.Text == text)
					return m;
			return null;
		}

		/// <summary>
		/// Runs action; each window that opens meanwhile goes to the next answer, which closes it
		/// and returns true. An answer left over, or a window with none, fails the test.
		/// </summary>
		public static void Answer(Action action, params Func<Form, bool>[] answers)
		{
			Queue<Func<Form, bool>> queue = new Queue<Func<Form, bool>>(answers);
			List<Form> seen = OpenForms();
			string error = null;
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += (s, e) =>
			{
				// An answer may open a nested dialog, which a nested Answer handles.
				timer.Stop();
				foreach (Form open in OpenForms())
				{
					if (seen.Contains(open) || !open.Visible)
						continue;
					seen.Add(open);
					if (queue.Count == 0 || !queue.Dequeue()(open))
					{
						error = error ?? "unexpected window: " + open.Text + " " + Message(open);
						open.DialogResult = DialogResult.Cancel;
					}
				}
				timer.Start();
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
			Assert.Null(error);
			Assert.Empty(queue);
		}

		// A copy, since closing a form changes Application.OpenForms.
		public static List<Form> OpenForms()
		{
			List<Form> forms = new List<Form>();
			foreach (Form open in Application.OpenForms)
				forms.Add(open);
			return forms;
		}

		/// <summary>
		/// The text of a message box, or null for another window.
		/// </summary>
		public static string Message(Form f)
		{
			FieldInfo text = f.GetType().GetField("msgbox_text", Any);
			return text == null ? null : (string)text.GetValue(f);
		}

		/// <summary>
		/// An answer that expects a message box containing text and presses result.
		/// </summary>
		public static Func<Form, bool> Box(string text, DialogResult result = DialogResult.OK)
		{
			return f =>
			{
				string m = Message(f);
				Assert.True(m != null && m.Contains(text), "expected message '" + text + "', got '" + m + "' in " + f.Text);
				f.DialogResult = result;
				return true;
			};
		}

		/// <summary>
		/// An answer that expects a dialog of type T, fills it and clicks the button with the given
		/// text, if any.
		/// </summary>
		public static Func<Form, bool> Dialog<T>(Action<T> fill, string button) where T : Form
		{
			return f =>
			{
				Assert.IsType<T>(f);
				fill((T)f);
				if (button != null)
					Button(f, button).PerformClick();
				return true;
			};
		}

		public static Button Button(Form f, string text)
		{
			foreach (Control c in f.Controls)
				if (c is Button && c.Text == text)
					return (Button)c;
			throw new ArgumentException("no button " + text + " in " + f.Text);
		}

		/// <summary>
		/// Lets the program's timer run until done() holds, for at most ten seconds.
		/// </summary>
		public static bool Wait(Func<bool> done)
		{
			for (int i = 0; i < 200 && !done(); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(50);
			}
			return done();
		}

		/// <summary>
		/// Whether the last picture MyPaint drew has a pixel of colour c inside r.
		/// </summary>
		public static bool Drawn(FormMain f, Color c, Rectangle r)
		{
			Bitmap b = Get<Bitmap>(f, "bmpBackbuffer");
			for (int x = r.Left; x < r.Right; x++)
				for (int y = r.Top; y < r.Bottom; y++)
					if (b.GetPixel(x, y).ToArgb() == c.ToArgb())
						return true;
			return false;
		}

		/// <summary>
		/// A tap with the pen at x, y, as FormMain's mouse handlers get it.
		/// </summary>
		public static void Tap(FormMain f, int x, int y)
		{
			Call(f, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			Call(f, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		/// <summary>
		/// The pen put down at x0, y0, moved in one step to x1, y1 and lifted there.
		/// </summary>
		public static void Drag(FormMain f, int x0, int y0, int x1, int y1)
		{
			Call(f, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x0, y0, 0));
			Call(f, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
			Call(f, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
		}

		public static T Get<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, Any).GetValue(o);
		}

		public static void Set(object o, string name, object value)
		{
			o.GetType().GetField(name, Any).SetValue(o, value);
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, Any).Invoke(o, args);
		}
	}
}
