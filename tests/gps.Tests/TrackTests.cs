/*
 * Checks track recording, loading, deletion and statistics. The recording test feeds fixes by
 * setting the static GPSLib.GPSData and calling FormMain's DecodeData through reflection, then
 * reads the records back from the file. The other tests write .trk files into _logs with
 * WriteTrack and drive the Track menu.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace gps.Tests
{
	public class TrackTests
	{
		// Writes points as WriteTrack does: ticks, longitude, latitude, altitude, speed, course.
		static void WriteTrack(string name, params float[] latSpeed)
		{
			using (BinaryWriter bw = new BinaryWriter(File.Create(UI.AppPath + "_logs/" + name)))
			{
				DateTime t = new DateTime(2026, 12, 14, 10, 0, 0);
				for (int i = 0; i < latSpeed.Length; i += 2)
				{
					bw.Write(t.AddSeconds(i / 2).Ticks);
					bw.Write(30.42069f);
					bw.Write(latSpeed[i]);
					bw.Write(10f);
					bw.Write(latSpeed[i + 1]);
					bw.Write(0f);
				}
			}
		}

		[Fact]
		public void EnableRecordsFixesIntoTheNamedTrack()
		{
			UI.Prepare();
			using (new Server())
			{
				FormMain f = UI.Start();
				try
				{
					// The slash in home/ride turns into an underscore in the file name, which the
					// *_home_ride.trk pattern below relies on.
					UI.Click(f, "Map", "Track > Enable", UI.Dialog<FormTrackNew>(d => d.tbName.Text = "home/ride", "OK"));
					Assert.True(UI.Item(f, "Map", "Track > Enable").Checked);
					Assert.True(UI.Item(f, "Map", "Track > Show").Checked);

					GPSData fix = new GPSData { Status = true, Latitude = 60.03f, Longitude = 30.42f, Altitude = 12f, Speed = 40f, Course = 45f };
					GPSLib.GPSData = fix;
					// The call with a fix writes one record. The second call, with an empty
					// GPSData whose Status is false, is expected to write nothing, as the 28-byte
					// length confirms.
					UI.Call(f, "DecodeData");
					GPSLib.GPSData = new GPSData();
					UI.Call(f, "DecodeData");

					string[] files = Directory.GetFiles(UI.AppPath + "_logs", "*_home_ride.trk");
					Assert.Single(files);
					byte[] b = File.ReadAllBytes(files[0]);
					Assert.Equal(28, b.Length);
					// The offsets follow the record layout: longitude at 8, latitude at 12,
					// altitude at 16 and speed at 20.
					Assert.Equal(30.42f, BitConverter.ToSingle(b, 8));
					Assert.Equal(60.03f, BitConverter.ToSingle(b, 12));
					Assert.Equal(40f, BitConverter.ToSingle(b, 20));

					// hidden, the track goes on across a change of map
					UI.Click(f, "Map", "Track > Show");
					UI.Click(f, "Map", "Zoom In");
					GPSLib.GPSData = fix;
					UI.Call(f, "DecodeData");
					// Hiding the track and zooming to another map still appends the next fix,
					// giving 56 bytes, two records.
					Assert.Equal(56, new FileInfo(files[0]).Length);
				}
				finally
				{
					GPSLib.GPSData = new GPSData();
					UI.Exit(f);
				}
			}
		}

		[Fact]
		public void LoadListsDeletesAndLoadsTrackFiles()
		{
			UI.Prepare();
			// 60.00390625 is 60 + 1/256, which a float holds exactly, so the latitude survives the
			// round trip unchanged.
			WriteTrack("a.trk", 60f, 0f, 60.00390625f, 36f);
			WriteTrack("b.trk", 60f, 0f);
			FormMain f = UI.Start();
			try
			{
				UI.Click(f, "Map", "Track > Load...", UI.Dialog<FormTrackLoad>(d =>
				{
					// Tracks are listed by file name. Delete removes the selected file from disk
					// and from the list, and Load then takes the remaining a.trk.
					Assert.Equal(new[] { "a.trk", "b.trk" }, d.lbTracks.Items.Cast<string>());
					d.lbTracks.SelectedIndex = 1;
					UI.Button(d, "Delete").PerformClick();
					Assert.Equal(new[] { "a.trk" }, d.lbTracks.Items.Cast<string>());
					d.lbTracks.SelectedIndex = 0;
				}, "Load"));
				Assert.False(File.Exists(UI.AppPath + "_logs/b.trk"));
				// The track array holds one entry per point, two for a.trk, and the maximum speed
				// is the larger of 0 and 36.
				Assert.Equal(2, UI.Get<Track[]>(f, "track").Length);
				Assert.Equal(36f, UI.Get<float>(f, "m_TrackMaxSpeed"));
				Assert.True(UI.Item(f, "Map", "Track > Show").Checked);
			}
			finally
			{
				UI.Exit(f);
			}
		}

		[Fact]
		public void StatisticsReportOnTheLoadedTrackInTheChosenUnits()
		{
			UI.Prepare();
			// 1/256 of a degree of latitude between points: 434.3 m.
			WriteTrack("a.trk", 60f, 0f, 60.00390625f, 36f, 60.0078125f, 72f);
			FormMain f = UI.Start();
			string text = null;
			try
			{
				// Before any load, Statistics only shows this box.
				UI.Click(f, "Map", "Track > Statistics", UI.Box("Track not loaded."));
				UI.Click(f, "Map", "Track > Load...", UI.Dialog<FormTrackLoad>(d => d.lbTracks.SelectedIndex = 0, "Load"));

				UI.Click(f, "Map", "Track > Statistics", UI.Dialog<FormStats>(d => text = d.tbStats.Text, "Close"));
				Assert.Contains("Distance:\t\t869 m", text);
				// Speeds 0, 36 and 72 give a maximum of 72 and an average of 36 over all points.
				// The motion average of 54 leaves out the standing point: (36 + 72) / 2.
				Assert.Contains("Speed Max.:\t72.00 Km/h", text);
				Assert.Contains("Speed Avg.:\t36.00 Km/h", text);
				Assert.Contains("Speed Avg. Motion:\t54.00 Km/h", text);

				FormMain.m_MeteringSystem = 1;
				UI.Click(f, "Map", "Track > Statistics", UI.Dialog<FormStats>(d => text = d.tbStats.Text, "Close"));
				// 868.6 / 0.3048 = 2849.7, shown as 2850 ft.
				Assert.Contains("Distance:\t\t2850 ft", text);
			}
			finally
			{
				// m_MeteringSystem is static, so it is reset before later tests run.
				FormMain.m_MeteringSystem = 0;
				UI.Exit(f);
			}
		}
	}
}
