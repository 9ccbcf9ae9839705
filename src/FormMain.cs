namespace gps
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Net;
	using System.Threading;
	using Microsoft.Win32;
	using System.Globalization;
	using System.Security.Cryptography;

	/// <summary>
	/// All program state is held in this one form: the map list and its tile bitmaps, GPS and track
	/// data, the online session, and the chat and room controls, shared by the UI thread, the tile
	/// loader thread and the web callbacks.
	/// </summary>
	public class FormMain : System.Windows.Forms.Form
	{
		#region PRIVATE MEMBERS
		/// <summary>
		/// Off-screen bitmap of client size that MyPaint draws every layer into before copying it
		/// to the screen in one call; it is recreated whenever the client size changes.
		/// </summary>
		private Bitmap			bmpBackbuffer;
		/// <summary>
		/// Visible part of the map in map pixels divided by zoomk; X and Y follow the scroll bar
		/// values, and Width and Height are the client size.
		/// </summary>
		private Rectangle		rectWindow;
		/// <summary>
		/// Tile bitmaps indexed [column, row], with the same shape as the current map's
		/// partfilenames divided by zoomk; SetMap rebuilds the grid and loadThread fills it.
		/// </summary>
		private BMPImage[,]	bmpImages;
		/// <summary>
		/// Anchor points for the time, speed, debug and coordinate labels, set once from the client
		/// size in the constructor; DrawText draws each label to the right of and above its anchor.
		/// </summary>
		private Rectangle		lTime;
		private Rectangle		lSpeed;
		private Rectangle		lDebug;
		private Rectangle		lCoords;
		/// <summary>
		/// Serial GPS reader; its static GPSLib.GPSData holds the latest parsed fix, which
		/// DecodeData copies into gpsData on each tick.
		/// </summary>
		private GPSLib			gl;
		/// <summary>
		/// Serial port and baud rate; 0 means choose automatically, and InitGPS writes back what
		/// GPSLib actually opened.
		/// </summary>
		private int			m_ComPort;
		private int			m_BaudRate;
		/// <summary>
		/// Intervals in timer ticks, one tick per second, between position uploads, user downloads,
		/// message polls and room-list refreshes; 0 turns that kind of request off.
		/// </summary>
		private int			m_GPSSendInterval = 30;
		private int			m_GPSReceiveInterval = 30;
		private int			m_MessagesReceiveInterval = 5;
		private int			m_RoomListInterval = 60;
		/// <summary>
		/// Identifier read from the device through PInvoke at startup and kept for the whole run.
		/// </summary>
		public static string	  m_DeviceID;
		/// <summary>
		/// Last free-memory reading taken by loadThread, shown on the debug line.
		/// </summary>
		private uint			m_AvailableMemory;
		/// <summary>
		/// True while a loadThread is running; MyPaint starts no second loader while it is set, and
		/// AddMapPart waits for it to clear before it resizes the tile grid.
		/// </summary>
		private bool			bLoadingMaps;
		/// <summary>
		/// Countdowns, in ticks, to the next request of each kind; InetPosUpdate fires a request
		/// when its counter reaches 0 and reloads it with the interval minus one, and other code
		/// sets a counter to 0 to get an answer on the next tick.
		/// </summary>
		private int			m_GPSSendTimer;
		private int			m_GPSReceiveTimer;
		private int			m_MessagesReceiveTimer;
		private int			m_RoomListTimer;
		/// <summary>
		/// Set when the room list or the selected room changes; the next EndReceiveData then
		/// rebuilds the room users combo box and clears the flag.
		/// </summary>
		private bool			m_bNeedUpdateRoomUsersList;
		
		/// <summary>
		/// Busy flags, one per kind of asynchronous request: the Begin method sets its flag and the
		/// callbacks clear it when the answer is read or fails, so a slow request is never started
		/// twice.
		/// </summary>
		private bool			m_bGettingMessages;
		private bool			m_bSendingData;
		private bool			m_bReceivingData;
		private bool			m_bGettingRoomList;
		private bool			m_bLoggingIn;

		/// <summary>
		/// Index chosen in the GPS options for who may see this position; 4 stops position uploads,
		/// and the server receives the index plus one.
		/// </summary>
		private int			m_ShowMyPosTo;
		/// <summary>
		/// Login name and the code the server returned at login; a code of 0 means not logged in,
		/// and most online actions check for a positive code.
		/// </summary>
		public static string	  m_CustomerLogin = "";
		public static int		  m_CustomerCode = 0;
		private string			  m_CustomerPassword = "";

		private bool			m_RememberMe;
		private bool			m_AutoLogin;
		/// <summary>
		/// Set when the settings key cannot be read, which makes the constructor create a default
		/// map and offer to search for the receiver.
		/// </summary>
		private bool			bFirstStart;

		/// <summary>
		/// Other users' positions from the last user download; EndReceiveData fills the list and
		/// MyPaint reads it, both inside lock(users).
		/// </summary>
		public static ArrayList	  users;

		/// <summary>
		/// Whether the GPS receiver should be used, whether online use is on, and whether the arrow
		/// and Return keys move the map.
		/// </summary>
		private bool			m_GPSEnabled;
		private bool			m_InetEnabled;
		private bool			m_PDAButtonsEnabled;

		/// <summary>
		/// Pointer positions: the previous move for drag panning, and the press point for telling a
		/// tap (under 4 pixels of movement) from a drag.
		/// </summary>
		private int			m_xMousePrev;
		private int			m_yMousePrev;
		private int			m_xMouseDown;
		private int			m_yMouseDown;
		private bool			bMouseDown;
		/// <summary>
		/// Usable client width and height computed from the screen size in FormMain_Resize, not
		/// read from the form.
		/// </summary>
		private int			m_cxClientSize;
		private int			m_cyClientSize;
		/// <summary>
		/// Room whose users are downloaded and shown; it starts at 1 and changes with the room
		/// combo box or with a newly created room.
		/// </summary>
		public static int		  m_CurrentRoomCode = 1;
		/// <summary>
		/// Index of the unit system passed to GPSLib's distance and speed formatting.
		/// </summary>
		public static int		  m_MeteringSystem = 0;
		/// <summary>
		/// Latest accepted fix for the whole program; Status is false whenever the receiver gives
		/// no valid fix, while the last coordinates stay.
		/// </summary>
		public static GPSData	  gpsData;
		/// <summary>
		/// Current GPS position in map pixels, updated by Navigate and drawn as a cross.
		/// </summary>
		private Point			currpos;
		/// <summary>
		/// Zoom level of the shown map, 1 to 16; zoomk is a divisor between stored map pixels and
		/// screen pixels that SetMap always sets to 1.
		/// </summary>
		private int			zoomlevel = 1;
		private int			zoomk = 1;

		private int			m_NumMaps;
		/// <summary>
		/// Current map as a 1-based index into map, so its entry is map[m_CurrMap - 1]; 0 means no
		/// map.
		/// </summary>
		private int			m_CurrMap;
		/// <summary>
		/// Every map at every zoom level; Map is a value type, so map[i].Field = ... writes into
		/// the array element itself.
		/// </summary>
		private Map[]			map;
		/// <summary>
		/// Pixels per degree of longitude (X) and latitude (Y) from the last conversion; both
		/// conversion methods recompute it from two calibration points on every call.
		/// </summary>
		private PointF			m_MapK;

		/// <summary>
		/// Track loaded from a file; the index below it is the point picked by the first tap in
		/// track calibration mode, 0 while none is picked.
		/// </summary>
		private Track[]			track;
		private int			m_NearestTrackPointIndex;
		/// <summary>
		/// Highest speed of the loaded track and the index of its first record at that speed, for
		/// the purple marker.
		/// </summary>
		private float			m_TrackMaxSpeed;
		private int			m_TrackMaxSpeedIndex;
		/// <summary>
		/// Loaded track converted to map pixels, built by MyPaint on first use and set to null
		/// whenever calibration points or the map change, so it is built again.
		/// </summary>
		private ArrayList		trackMapPointsLoaded;

		/// <summary>
		/// Track being recorded: its points in memory, their map pixels, and the file each new
		/// point is appended to.
		/// </summary>
		private ArrayList		ctrack;
		private ArrayList		trackMapPointsCurrent;
		private string			CTrackFileName;
		/// <summary>
		/// Highest and mean speed of the recording, shown in the speed label.
		/// </summary>
		private float			MaxSpeed;
		private float			AvgSpeed;
		/// <summary>
		/// MyPaint draws only every n-th track point, lowering n when a tick took under 300 ms and
		/// raising it when it took over 500 ms.
		/// </summary>
		private int			TrackSampleSize = 10;
		/// <summary>
		/// Milliseconds the last timer tick took, including the repaint.
		/// </summary>
		private int			ProcessingTime;
		/// <summary>
		/// Which speed the label shows (0 current, 1 maximum, 2 average), and a counter for taps on
		/// the time label; both are cycled by tapping.
		/// </summary>
		private int			SpeedInfo;
		private int			TimeInfo;

		/// <summary>
		/// Path being drawn by taps, and the file its points are appended to.
		/// </summary>
		private ArrayList		cpath;
		private string			CPathFileName;

		/// <summary>
		/// Program folder with a trailing backslash; every data file and folder path is built from
		/// it.
		/// </summary>
		public static string	  m_AppPath = "";

		/// <summary>
		/// Drawing scale for marks and text: 2 on screens whose shorter side is 480 pixels, 1
		/// otherwise.
		/// </summary>
		public static int		  ResK = 1;

		/// <summary>
		/// Rooms from the last room list, with a header of code 0 at index 0 so each index matches
		/// the room combo box.
		/// </summary>
		private ArrayList		arRooms;
		private ArrayList		arRoomUsers;
		/// <summary>
		/// Room the user has joined, 0 when none; messages are polled only while it is positive.
		/// </summary>
		private int			m_JoinedRoomCode;

		/// <summary>
		/// Raw NMEA log file name, fixed on the first write.
		/// </summary>
		private string			GPSRawDataFile;
		/// <summary>
		/// Text of the message being sent, kept so EndSendMessage can echo it into the chat once
		/// the server accepts it.
		/// </summary>
		private string			msgSend = "";
		
		public MainMenu		 mainMenu;
		
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.MenuItem menuItemFileExit;
		private System.Windows.Forms.HScrollBar hScrollBar;
		private System.Windows.Forms.VScrollBar vScrollBar;
		private System.Windows.Forms.MenuItem menuItemMap;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItemMapNavigate;
		private System.Windows.Forms.Timer timer;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItemMapLoad;
		private System.Windows.Forms.MenuItem menuItemView;
		private System.Windows.Forms.MenuItem menuItemViewCoordinates;
		private System.Windows.Forms.MenuItem menuItemViewSpeed;
		private System.Windows.Forms.MenuItem menuItemViewScrollBars;
		private System.Windows.Forms.MenuItem menuItemViewDateTime;
		private System.Windows.Forms.MenuItem menuItemMapShowCalibratePoints;
		private System.Windows.Forms.MenuItem menuItemMapPath;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItemMapPathLoad;
		private System.Windows.Forms.MenuItem menuItemMapPathSave;
		private System.Windows.Forms.MenuItem menuItemMapTrack;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItemMapTrackShow;
		private System.Windows.Forms.MenuItem menuItemMapPathShow;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItemMapTrackLoad;
		private System.Windows.Forms.MenuItem menuItemMapPathNew;
		private System.Windows.Forms.MenuItem menuItemMapPathUndoPoint;
		private System.Windows.Forms.MenuItem menuItemMapTrackStats;
		private System.Windows.Forms.MenuItem menuItemFileAbout;
		private System.Windows.Forms.MenuItem menuItemMapTrackEnabled;
		private System.Windows.Forms.MenuItem menuItemMapTrackLine;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItemMapTrackPoints;

		private System.Windows.Forms.MenuItem menuItemMapCalibrateGPS;
		private System.Windows.Forms.MenuItem menuItemMapCalibrateTrack;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItemMapZoomIn;
		private System.Windows.Forms.MenuItem menuItemMapZoomOut;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.MenuItem menuItemFileLogin;
		private System.Windows.Forms.MenuItem menuItem17;
		private System.Windows.Forms.MenuItem menuItemPeople;
		private System.Windows.Forms.MenuItem menuItemPeopleChat;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem menuItemPeopleSearch;
		private System.Windows.Forms.MenuItem menuItemSettings;
		private System.Windows.Forms.MenuItem menuItem20;
		private System.Windows.Forms.MenuItem menuItemStartSettingsGPS;
		private System.Windows.Forms.MenuItem menuItemStartSettingsGeneral;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItemMapViewUsers;
		private System.Windows.Forms.Button btnCreateNew;
		private System.Windows.Forms.Button btnJoin;
		private System.Windows.Forms.Button btnAddToFriends;
		private System.Windows.Forms.ComboBox cbRoomUsers;
		private System.Windows.Forms.ComboBox cbRooms;
		private System.Windows.Forms.TextBox tbChat;
		private System.Windows.Forms.TextBox tbMessage;
		private System.Windows.Forms.Button btnSend;
		private System.Windows.Forms.MenuItem menuItemTest;
		private System.Windows.Forms.MenuItem menuItemMapCenter;
		#endregion


		/// <summary>
		/// Builds the window in a fixed order: paths and settings first, then the client size, maps
		/// and GPS, then the automatic login, and the timer last so no tick runs on half-set state.
		/// </summary>
		public FormMain()
		{
			InitializeComponent();

			// Folder of the running program; every data path is built by appending to it.
			m_AppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
			m_DeviceID = PInvoke.GetDeviceID();

			// Removed items are no longer shown, but their Checked states still decide what taps
			// and drawing do.
			menuItemMap.MenuItems.Remove(menuItemMapLoad);
			menuItemMap.MenuItems.Remove(menuItem8);
			menuItemMap.MenuItems.Remove(menuItemMapPath);
			menuItemMap.MenuItems.Remove(menuItemMapCalibrateGPS);
			menuItemMap.MenuItems.Remove(menuItemMapCalibrateTrack);
			menuItemMap.MenuItems.Remove(menuItemMapNavigate);
			menuItemMapTrack.MenuItems.Remove(menuItemMapTrackLine);
			menuItemMapTrack.MenuItems.Remove(menuItemMapTrackPoints);
			menuItemMapTrack.MenuItems.Remove(menuItem10);
			menuItemView.MenuItems.Remove(menuItemViewDateTime);

			menuItemMap.MenuItems.Remove(menuItem1);
			menuItemMap.MenuItems.Remove(menuItem6);
			menuItemMap.MenuItems.Remove(menuItemTest);
			menuItemView.MenuItems.Remove(menuItemMapShowCalibratePoints);
			mainMenu.MenuItems.Remove(menuItemPeople);
			// Created before SetMap runs below, because its MyPaint reads gl, gpsData and users.
			gl = new GPSLib();
			gpsData = new GPSData();
			users = new ArrayList();

			// Reads the registry settings, including the current map number, GPS port and login; a
			// missing key sets bFirstStart.
			LoadProgData();
			// Folders for tiles, GPS logs, and tracks and paths; CreateDirectory leaves an
			// existing folder as it is.
			Directory.CreateDirectory(m_AppPath + "_maps");
			Directory.CreateDirectory(m_AppPath + "_logs");
			Directory.CreateDirectory(m_AppPath + "_trks");

			// Computes m_cxClientSize, m_cyClientSize, ResK and the scroll bar places, which the
			// label anchors and SetMap below need.
			FormMain_Resize(null, null);

			currpos = new Point(0, 0);

			// Scroll bar visibility follows the saved View setting.
			if (!menuItemViewScrollBars.Checked)
			{
				hScrollBar.Visible = false;
				vScrollBar.Visible = false;
			}
			else
			{
				hScrollBar.Visible = true;
				vScrollBar.Visible = true;
			}

			// Label anchors measured from the bottom of the client area; lTime and lDebug sit at
			// the left edge.
			lTime = new Rectangle(0, m_cyClientSize - 30, 0, 0);
			lSpeed = new Rectangle(m_cxClientSize / 2, m_cyClientSize - 30, m_cxClientSize / 2, 0);
			lDebug = new Rectangle(0, m_cyClientSize - 50, 0, 0);
			lCoords = new Rectangle(0, 20, 0, 0);

			// When no map list can be read, a default map is made by downloading one tile around
			// fixed default coordinates; AddMap also makes it the current map.
			if (!bFirstStart)
			{
				if (!LoadMaps())
				{
					MessageBox.Show("Creating new default map.");
					AddMap("Default", 1, 60.032978f, 30.42069f, 5);
				}
			}
			else
			{
				MessageBox.Show("Creating new default map.");
				AddMap("Default", 1, 60.032978f, 30.42069f, 5);
			}

			// Shows the saved map; SetMap falls back to map 1 when the saved number is out of
			// range.
			if (m_CurrMap != 0)
			{
				SetMap(m_CurrMap);
			}
			// The room list starts empty; EndGetRoomList fills it.
			arRooms = new ArrayList();
			arRoomUsers = new ArrayList();
			// On first start the user is asked before the receiver is searched for; otherwise a
			// saved enabled setting opens it at once, and a failure turns GPS off until the
			// settings dialog turns it on again.
			if (bFirstStart)
			{
				DialogResult r = MessageBox.Show("Do you like to find your attached GPS receiver now?", "Zalrevo", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (r == DialogResult.Yes)
				{
					m_GPSEnabled = true;
					if (!InitGPS())
					{
						MessageBox.Show("Cannot find GPS receiver. Please make sure it attached to PocketPC or Bluetooth connection is enabled. To reenable GPS receiving please go to Start/Settings/GPS menu.");
						m_GPSEnabled = false;
					}
				}
			}
			else
			{
				if(m_GPSEnabled) 
				if (!InitGPS())
				{
					MessageBox.Show("Cannot find GPS receiver. Please make sure it attached to PocketPC or Bluetooth connection is enabled. To reenable GPS receiving please go to Start/Settings/GPS menu.");
					m_GPSEnabled = false;
				}
			}
			
			// Automatic login runs as a blocking request, and only when not logged in and both the
			// saved login and password are non-empty.
			if (m_AutoLogin)
			{
				if (m_CustomerCode == 0 && m_CustomerLogin != "" && m_CustomerPassword != "")
				{
					if (!InetLogin(m_CustomerLogin, m_CustomerPassword))
					{
						MessageBox.Show("Cannot login automatically.");
					}
				}
			}

			// Timer always on
			timer.Enabled = true;
		}

		/// <summary>
		/// Only the base form is disposed here; the serial port is closed in FormMain_Closing.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemFile = new System.Windows.Forms.MenuItem();
			this.menuItemFileLogin = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.menuItemSettings = new System.Windows.Forms.MenuItem();
			this.menuItemStartSettingsGeneral = new System.Windows.Forms.MenuItem();
			this.menuItemStartSettingsGPS = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItemFileAbout = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItemFileExit = new System.Windows.Forms.MenuItem();
			this.menuItemMap = new System.Windows.Forms.MenuItem();
			this.menuItemMapLoad = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItemMapTrack = new System.Windows.Forms.MenuItem();
			this.menuItemMapTrackLoad = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItemMapTrackEnabled = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItemMapTrackShow = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItemMapTrackLine = new System.Windows.Forms.MenuItem();
			this.menuItemMapTrackPoints = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItemMapTrackStats = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItemMapPath = new System.Windows.Forms.MenuItem();
			this.menuItemMapPathNew = new System.Windows.Forms.MenuItem();
			this.menuItemMapPathUndoPoint = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItemMapPathShow = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItemMapPathLoad = new System.Windows.Forms.MenuItem();
			this.menuItemMapPathSave = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItemMapCalibrateGPS = new System.Windows.Forms.MenuItem();
			this.menuItemMapCalibrateTrack = new System.Windows.Forms.MenuItem();
			this.menuItemMapNavigate = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemMapCenter = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItemView = new System.Windows.Forms.MenuItem();
			this.menuItemViewCoordinates = new System.Windows.Forms.MenuItem();
			this.menuItemViewSpeed = new System.Windows.Forms.MenuItem();
			this.menuItemViewDateTime = new System.Windows.Forms.MenuItem();
			this.menuItemViewScrollBars = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItemMapShowCalibratePoints = new System.Windows.Forms.MenuItem();
			this.menuItemMapViewUsers = new System.Windows.Forms.MenuItem();
			this.menuItem20 = new System.Windows.Forms.MenuItem();
			this.menuItemMapZoomIn = new System.Windows.Forms.MenuItem();
			this.menuItemMapZoomOut = new System.Windows.Forms.MenuItem();
			this.menuItemTest = new System.Windows.Forms.MenuItem();
			this.menuItemPeople = new System.Windows.Forms.MenuItem();
			this.menuItemPeopleChat = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.menuItemPeopleSearch = new System.Windows.Forms.MenuItem();
			this.hScrollBar = new System.Windows.Forms.HScrollBar();
			this.vScrollBar = new System.Windows.Forms.VScrollBar();
			this.timer = new System.Windows.Forms.Timer();
			this.btnCreateNew = new System.Windows.Forms.Button();
			this.btnJoin = new System.Windows.Forms.Button();
			this.btnAddToFriends = new System.Windows.Forms.Button();
			this.cbRoomUsers = new System.Windows.Forms.ComboBox();
			this.cbRooms = new System.Windows.Forms.ComboBox();
			this.tbChat = new System.Windows.Forms.TextBox();
			this.tbMessage = new System.Windows.Forms.TextBox();
			this.btnSend = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItemFile);
			this.mainMenu.MenuItems.Add(this.menuItemMap);
			this.mainMenu.MenuItems.Add(this.menuItemPeople);
			// 
			// menuItemFile
			// 
			this.menuItemFile.MenuItems.Add(this.menuItemFileLogin);
			this.menuItemFile.MenuItems.Add(this.menuItem17);
			this.menuItemFile.MenuItems.Add(this.menuItemSettings);
			this.menuItemFile.MenuItems.Add(this.menuItem4);
			this.menuItemFile.MenuItems.Add(this.menuItemFileAbout);
			this.menuItemFile.MenuItems.Add(this.menuItem2);
			this.menuItemFile.MenuItems.Add(this.menuItemFileExit);
			this.menuItemFile.Text = "Start";
			// 
			// menuItemFileLogin
			// 
			this.menuItemFileLogin.Text = "Login/Register...";
			this.menuItemFileLogin.Click += new System.EventHandler(this.menuItemFileLogin_Click);
			// 
			// menuItem17
			// 
			this.menuItem17.Text = "-";
			// 
			// menuItemSettings
			// 
			this.menuItemSettings.MenuItems.Add(this.menuItemStartSettingsGeneral);
			this.menuItemSettings.MenuItems.Add(this.menuItemStartSettingsGPS);
			this.menuItemSettings.Text = "Settings";
			// 
			// menuItemStartSettingsGeneral
			// 
			this.menuItemStartSettingsGeneral.Text = "General...";
			this.menuItemStartSettingsGeneral.Click += new System.EventHandler(this.menuItemStartSettingsGeneral_Click);
			// 
			// menuItemStartSettingsGPS
			// 
			this.menuItemStartSettingsGPS.Text = "GPS...";
			this.menuItemStartSettingsGPS.Click += new System.EventHandler(this.menuItemFileOptions_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "-";
			// 
			// menuItemFileAbout
			// 
			this.menuItemFileAbout.Text = "About...";
			this.menuItemFileAbout.Click += new System.EventHandler(this.menuItemFileAbout_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "-";
			// 
			// menuItemFileExit
			// 
			this.menuItemFileExit.Text = "Exit";
			this.menuItemFileExit.Click += new System.EventHandler(this.menuItemFileExit_Click);
			// 
			// menuItemMap
			// 
			this.menuItemMap.MenuItems.Add(this.menuItemMapLoad);
			this.menuItemMap.MenuItems.Add(this.menuItem8);
			this.menuItemMap.MenuItems.Add(this.menuItemMapTrack);
			this.menuItemMap.MenuItems.Add(this.menuItem3);
			this.menuItemMap.MenuItems.Add(this.menuItemMapPath);
			this.menuItemMap.MenuItems.Add(this.menuItem6);
			this.menuItemMap.MenuItems.Add(this.menuItemMapCalibrateGPS);
			this.menuItemMap.MenuItems.Add(this.menuItemMapCalibrateTrack);
			this.menuItemMap.MenuItems.Add(this.menuItemMapNavigate);
			this.menuItemMap.MenuItems.Add(this.menuItem1);
			this.menuItemMap.MenuItems.Add(this.menuItemMapCenter);
			this.menuItemMap.MenuItems.Add(this.menuItem15);
			this.menuItemMap.MenuItems.Add(this.menuItemView);
			this.menuItemMap.MenuItems.Add(this.menuItem20);
			this.menuItemMap.MenuItems.Add(this.menuItemMapZoomIn);
			this.menuItemMap.MenuItems.Add(this.menuItemMapZoomOut);
			this.menuItemMap.MenuItems.Add(this.menuItemTest);
			this.menuItemMap.Text = "Map";
			// 
			// menuItemMapLoad
			// 
			this.menuItemMapLoad.Text = "Load...";
			this.menuItemMapLoad.Click += new System.EventHandler(this.menuItemMapLoad_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Text = "-";
			// 
			// menuItemMapTrack
			// 
			this.menuItemMapTrack.MenuItems.Add(this.menuItemMapTrackLoad);
			this.menuItemMapTrack.MenuItems.Add(this.menuItem13);
			this.menuItemMapTrack.MenuItems.Add(this.menuItemMapTrackEnabled);
			this.menuItemMapTrack.MenuItems.Add(this.menuItem5);
			this.menuItemMapTrack.MenuItems.Add(this.menuItemMapTrackShow);
			this.menuItemMapTrack.MenuItems.Add(this.menuItem10);
			this.menuItemMapTrack.MenuItems.Add(this.menuItemMapTrackLine);
			this.menuItemMapTrack.MenuItems.Add(this.menuItemMapTrackPoints);
			this.menuItemMapTrack.MenuItems.Add(this.menuItem14);
			this.menuItemMapTrack.MenuItems.Add(this.menuItemMapTrackStats);
			this.menuItemMapTrack.Text = "Track";
			// 
			// menuItemMapTrackLoad
			// 
			this.menuItemMapTrackLoad.Text = "Load...";
			this.menuItemMapTrackLoad.Click += new System.EventHandler(this.menuItemMapTrackLoad_Click);
			// 
			// menuItem13
			// 
			this.menuItem13.Text = "-";
			// 
			// menuItemMapTrackEnabled
			// 
			this.menuItemMapTrackEnabled.Text = "Enable";
			this.menuItemMapTrackEnabled.Click += new System.EventHandler(this.menuItemMapTrackEnabled_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "-";
			// 
			// menuItemMapTrackShow
			// 
			this.menuItemMapTrackShow.Text = "Show";
			this.menuItemMapTrackShow.Click += new System.EventHandler(this.menuItemMapTrackShow_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Text = "-";
			// 
			// menuItemMapTrackLine
			// 
			this.menuItemMapTrackLine.Checked = true;
			this.menuItemMapTrackLine.Text = "Line";
			this.menuItemMapTrackLine.Click += new System.EventHandler(this.menuItemMapTrackLine_Click);
			// 
			// menuItemMapTrackPoints
			// 
			this.menuItemMapTrackPoints.Text = "Points";
			this.menuItemMapTrackPoints.Click += new System.EventHandler(this.menuItemMapTrackPoints_Click);
			// 
			// menuItem14
			// 
			this.menuItem14.Text = "-";
			// 
			// menuItemMapTrackStats
			// 
			this.menuItemMapTrackStats.Text = "Statistics";
			this.menuItemMapTrackStats.Click += new System.EventHandler(this.menuItemMapTrackStats_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "-";
			// 
			// menuItemMapPath
			// 
			this.menuItemMapPath.MenuItems.Add(this.menuItemMapPathNew);
			this.menuItemMapPath.MenuItems.Add(this.menuItemMapPathUndoPoint);
			this.menuItemMapPath.MenuItems.Add(this.menuItem7);
			this.menuItemMapPath.MenuItems.Add(this.menuItemMapPathShow);
			this.menuItemMapPath.MenuItems.Add(this.menuItem9);
			this.menuItemMapPath.MenuItems.Add(this.menuItemMapPathLoad);
			this.menuItemMapPath.MenuItems.Add(this.menuItemMapPathSave);
			this.menuItemMapPath.Text = "Path";
			// 
			// menuItemMapPathNew
			// 
			this.menuItemMapPathNew.Text = "Start New";
			this.menuItemMapPathNew.Click += new System.EventHandler(this.menuItemMapPathNew_Click);
			// 
			// menuItemMapPathUndoPoint
			// 
			this.menuItemMapPathUndoPoint.Text = "Undo Point";
			this.menuItemMapPathUndoPoint.Click += new System.EventHandler(this.menuItemMapPathUndoPoint_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Text = "-";
			// 
			// menuItemMapPathShow
			// 
			this.menuItemMapPathShow.Text = "Show";
			this.menuItemMapPathShow.Click += new System.EventHandler(this.menuItemMapPathShow_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Text = "-";
			// 
			// menuItemMapPathLoad
			// 
			this.menuItemMapPathLoad.Text = "Load...";
			this.menuItemMapPathLoad.Click += new System.EventHandler(this.menuItemMapPathLoad_Click);
			// 
			// menuItemMapPathSave
			// 
			this.menuItemMapPathSave.Text = "Save...";
			// 
			// menuItem6
			// 
			this.menuItem6.Text = "-";
			// 
			// menuItemMapCalibrateGPS
			// 
			this.menuItemMapCalibrateGPS.Checked = true;
			this.menuItemMapCalibrateGPS.Text = "Calibrate GPS";
			this.menuItemMapCalibrateGPS.Click += new System.EventHandler(this.menuItemMapCalibrateGPS_Click);
			// 
			// menuItemMapCalibrateTrack
			// 
			this.menuItemMapCalibrateTrack.Text = "Calibrate Track";
			this.menuItemMapCalibrateTrack.Click += new System.EventHandler(this.menuItemMapCalibrateTrack_Click);
			// 
			// menuItemMapNavigate
			// 
			this.menuItemMapNavigate.Text = "Navigate";
			this.menuItemMapNavigate.Click += new System.EventHandler(this.menuItemMapNavigate_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// menuItemMapCenter
			// 
			this.menuItemMapCenter.Checked = true;
			this.menuItemMapCenter.Text = "GPS Centered";
			this.menuItemMapCenter.Click += new System.EventHandler(this.menuItemMapCenter_Click);
			// 
			// menuItem15
			// 
			this.menuItem15.Text = "-";
			// 
			// menuItemView
			// 
			this.menuItemView.MenuItems.Add(this.menuItemViewCoordinates);
			this.menuItemView.MenuItems.Add(this.menuItemViewSpeed);
			this.menuItemView.MenuItems.Add(this.menuItemViewDateTime);
			this.menuItemView.MenuItems.Add(this.menuItemViewScrollBars);
			this.menuItemView.MenuItems.Add(this.menuItem11);
			this.menuItemView.MenuItems.Add(this.menuItemMapShowCalibratePoints);
			this.menuItemView.MenuItems.Add(this.menuItemMapViewUsers);
			this.menuItemView.Text = "View";
			// 
			// menuItemViewCoordinates
			// 
			this.menuItemViewCoordinates.Checked = true;
			this.menuItemViewCoordinates.Text = "Coordinates";
			this.menuItemViewCoordinates.Click += new System.EventHandler(this.menuItemViewCoordinates_Click);
			// 
			// menuItemViewSpeed
			// 
			this.menuItemViewSpeed.Checked = true;
			this.menuItemViewSpeed.Text = "Speed";
			this.menuItemViewSpeed.Click += new System.EventHandler(this.menuItemViewSpeed_Click);
			// 
			// menuItemViewDateTime
			// 
			this.menuItemViewDateTime.Checked = true;
			this.menuItemViewDateTime.Text = "Date/Time";
			this.menuItemViewDateTime.Click += new System.EventHandler(this.menuItemViewDateTime_Click);
			// 
			// menuItemViewScrollBars
			// 
			this.menuItemViewScrollBars.Checked = true;
			this.menuItemViewScrollBars.Text = "Scroll Bars";
			this.menuItemViewScrollBars.Click += new System.EventHandler(this.menuItemViewScrollBars_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Text = "-";
			// 
			// menuItemMapShowCalibratePoints
			// 
			this.menuItemMapShowCalibratePoints.Checked = true;
			this.menuItemMapShowCalibratePoints.Text = "Cal. Points";
			this.menuItemMapShowCalibratePoints.Click += new System.EventHandler(this.menuItemMapShowCalibratePoints_Click);
			// 
			// menuItemMapViewUsers
			// 
			this.menuItemMapViewUsers.Checked = true;
			this.menuItemMapViewUsers.Text = "Users";
			this.menuItemMapViewUsers.Click += new System.EventHandler(this.menuItemMapViewUsers_Click);
			// 
			// menuItem20
			// 
			this.menuItem20.Text = "-";
			// 
			// menuItemMapZoomIn
			// 
			this.menuItemMapZoomIn.Text = "Zoom In";
			this.menuItemMapZoomIn.Click += new System.EventHandler(this.menuItemMapZoomIn_Click);
			// 
			// menuItemMapZoomOut
			// 
			this.menuItemMapZoomOut.Text = "Zoom Out";
			this.menuItemMapZoomOut.Click += new System.EventHandler(this.menuItemMapZoomOut_Click);
			// 
			// menuItemTest
			// 
			this.menuItemTest.Text = "Test";
			this.menuItemTest.Click += new System.EventHandler(this.menuItemTest_Click);
			// 
			// menuItemPeople
			// 
			this.menuItemPeople.MenuItems.Add(this.menuItemPeopleChat);
			this.menuItemPeople.MenuItems.Add(this.menuItem16);
			this.menuItemPeople.MenuItems.Add(this.menuItemPeopleSearch);
			this.menuItemPeople.Text = "People";
			// 
			// menuItemPeopleChat
			// 
			this.menuItemPeopleChat.Text = "Show Chat";
			this.menuItemPeopleChat.Click += new System.EventHandler(this.menuItemPeopleChat_Click);
			// 
			// menuItem16
			// 
			this.menuItem16.Text = "-";
			// 
			// menuItemPeopleSearch
			// 
			this.menuItemPeopleSearch.Text = "Search...";
			this.menuItemPeopleSearch.Click += new System.EventHandler(this.menuItemPeopleSearch_Click);
			// 
			// hScrollBar
			// 
			this.hScrollBar.Location = new System.Drawing.Point(0, 261);
			this.hScrollBar.Maximum = 91;
			this.hScrollBar.Name = "hScrollBar";
			this.hScrollBar.Size = new System.Drawing.Size(240, 8);
			this.hScrollBar.TabIndex = 13;
			this.hScrollBar.ValueChanged += new System.EventHandler(this.hScrollBar_ValueChanged);
			// 
			// vScrollBar
			// 
			this.vScrollBar.Location = new System.Drawing.Point(232, 0);
			this.vScrollBar.Maximum = 91;
			this.vScrollBar.Name = "vScrollBar";
			this.vScrollBar.Size = new System.Drawing.Size(8, 262);
			this.vScrollBar.TabIndex = 12;
			this.vScrollBar.ValueChanged += new System.EventHandler(this.vScrollBar_ValueChanged);
			// 
			// timer
			// 
			this.timer.Interval = 1000;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// btnCreateNew
			// 
			this.btnCreateNew.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.btnCreateNew.Location = new System.Drawing.Point(39, 20);
			this.btnCreateNew.Name = "btnCreateNew";
			this.btnCreateNew.Size = new System.Drawing.Size(82, 16);
			this.btnCreateNew.TabIndex = 0;
			this.btnCreateNew.Text = "Create New";
			this.btnCreateNew.Visible = false;
			this.btnCreateNew.Click += new System.EventHandler(this.btnCreateNew_Click);
			// 
			// btnJoin
			// 
			this.btnJoin.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.btnJoin.Location = new System.Drawing.Point(0, 20);
			this.btnJoin.Name = "btnJoin";
			this.btnJoin.Size = new System.Drawing.Size(40, 16);
			this.btnJoin.TabIndex = 1;
			this.btnJoin.Text = "Join";
			this.btnJoin.Visible = false;
			this.btnJoin.Click += new System.EventHandler(this.btnJoin_Click);
			// 
			// btnAddToFriends
			// 
			this.btnAddToFriends.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.btnAddToFriends.Location = new System.Drawing.Point(120, 20);
			this.btnAddToFriends.Name = "btnAddToFriends";
			this.btnAddToFriends.Size = new System.Drawing.Size(112, 16);
			this.btnAddToFriends.TabIndex = 2;
			this.btnAddToFriends.Text = "Add To Friends";
			this.btnAddToFriends.Visible = false;
			// 
			// cbRoomUsers
			// 
			this.cbRoomUsers.Location = new System.Drawing.Point(120, 0);
			this.cbRoomUsers.Name = "cbRoomUsers";
			this.cbRoomUsers.Size = new System.Drawing.Size(112, 22);
			this.cbRoomUsers.TabIndex = 3;
			this.cbRoomUsers.Visible = false;
			// 
			// cbRooms
			// 
			this.cbRooms.Location = new System.Drawing.Point(0, 0);
			this.cbRooms.Name = "cbRooms";
			this.cbRooms.Size = new System.Drawing.Size(122, 22);
			this.cbRooms.TabIndex = 4;
			this.cbRooms.Visible = false;
			this.cbRooms.SelectedIndexChanged += new System.EventHandler(this.cbRooms_SelectedIndexChanged);
			// 
			// tbChat
			// 
			this.tbChat.Location = new System.Drawing.Point(0, 35);
			this.tbChat.Multiline = true;
			this.tbChat.Name = "tbChat";
			this.tbChat.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbChat.Size = new System.Drawing.Size(232, 80);
			this.tbChat.TabIndex = 5;
			this.tbChat.Visible = false;
			this.tbChat.GotFocus += new System.EventHandler(this.tbChat_GotFocus);
			// 
			// tbMessage
			// 
			this.tbMessage.Location = new System.Drawing.Point(0, 114);
			this.tbMessage.Multiline = true;
			this.tbMessage.Name = "tbMessage";
			this.tbMessage.Size = new System.Drawing.Size(194, 40);
			this.tbMessage.TabIndex = 6;
			this.tbMessage.Visible = false;
			this.tbMessage.LostFocus += new System.EventHandler(this.tbMessage_LostFocus);
			this.tbMessage.GotFocus += new System.EventHandler(this.tbMessage_GotFocus);
			this.tbMessage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbMessage_KeyDown);
			// 
			// btnSend
			// 
			this.btnSend.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.btnSend.Location = new System.Drawing.Point(192, 114);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new System.Drawing.Size(40, 40);
			this.btnSend.TabIndex = 7;
			this.btnSend.Text = "Send";
			this.btnSend.Visible = false;
			this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// FormMain
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btnCreateNew);
			this.Controls.Add(this.btnJoin);
			this.Controls.Add(this.btnAddToFriends);
			this.Controls.Add(this.cbRoomUsers);
			this.Controls.Add(this.cbRooms);
			this.Controls.Add(this.tbChat);
			this.Controls.Add(this.tbMessage);
			this.Controls.Add(this.btnSend);
			this.Controls.Add(this.vScrollBar);
			this.Controls.Add(this.hScrollBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu;
			this.Name = "FormMain";
			this.Text = "Zalrevo";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormMain_Paint);
			this.Resize += new System.EventHandler(this.FormMain_Resize);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseUp);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseMove);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseDown);
			this.ResumeLayout(false);
		}
		#endregion


		/// <summary>
		/// Windows Forms expects its UI thread in a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// GPS_SERVER points the program at another web service, such as the stand-in.
			if (Environment.GetEnvironmentVariable("GPS_SERVER") != null)
				Inet.m_ServerAddress = Environment.GetEnvironmentVariable("GPS_SERVER");
			// Runs the message loop until the main window closes.
			Application.Run(new FormMain());
		}
	
		/// <summary>
		/// Closing the form runs FormMain_Closing, which saves maps and settings.
		/// </summary>
		private void menuItemFileExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Moves the view vertically; at the bottom edge or at 0 it first grows the map by two rows
		/// of tiles through AddMapPart, then stores the new view center in the map so it is saved
		/// and restored.
		/// </summary>
		private void vScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			// A value past Maximum minus the client height counts as the bottom edge; for 3 rows
			// of 400-pixel tiles (Maximum 1200) and a client height of 268 that is any value over
			// 932.
			if (vScrollBar.Value > (vScrollBar.Maximum - m_cyClientSize))
			{
				rectWindow.Y = vScrollBar.Value;
				// AddMapPart calls SetMap, which resets the view from the stored center and sets
				// the scroll bar values again, so this handler can run again inside this call.
				AddMapPart((int)PartPosEnum.Bottom);
			}
			else if (vScrollBar.Value == 0)
			{
				rectWindow.Y = vScrollBar.Value;
				AddMapPart((int)PartPosEnum.Top);
			}
			else if (vScrollBar.Value > 0)
			{
				rectWindow.Y = vScrollBar.Value;
			}
			else
			{
				vScrollBar.Value = rectWindow.Y = 0;
			}

			if (m_CurrMap != 0)
			{
				// Stores the map pixel at the view center; with Y at 300 and a height of 268 the
				// stored center is 300 + 134 = 434.
				map[m_CurrMap-1].MapLastPosY = rectWindow.Y * zoomk + rectWindow.Height / 2 * zoomk;
			}
		}

		/// <summary>
		/// Moves the view horizontally, growing the map by two columns at the right edge or by five
		/// columns at the left edge before storing the new center.
		/// </summary>
		private void hScrollBar_ValueChanged(object sender, System.EventArgs e)
		{
			if (hScrollBar.Value > (hScrollBar.Maximum - m_cxClientSize))
			{
				rectWindow.X = hScrollBar.Value;
				// New columns go to the right of the grid; existing tiles keep their columns and
				// calibration points.
				AddMapPart((int)PartPosEnum.Right);
			}
			else if (hScrollBar.Value == 0)
			{
				rectWindow.X = hScrollBar.Value;
				// Five new columns go to the left; AddMapPart shifts calibration points and the
				// stored center so the same ground stays under the same pixel.
				AddMapPart((int)PartPosEnum.Left);
			}
			else if (hScrollBar.Value > 0)
			{
				rectWindow.X = hScrollBar.Value;
			}
			else
			{
				hScrollBar.Value = rectWindow.X = 0;
			}

			if (m_CurrMap != 0)
			{
				// Stored center X, e.g. 480 + 240 / 2 = 600 for a 240-pixel-wide view starting at
				// X 480.
				map[m_CurrMap-1].MapLastPosX = rectWindow.X * zoomk + rectWindow.Width / 2 * zoomk;
			}
		}

		/// <summary>
		/// Starts a possible tap or drag; the press point and the previous point both begin at the
		/// pointer.
		/// </summary>
		private void FormMain_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			bMouseDown = true;
			m_xMouseDown = m_xMousePrev = e.X;
			m_yMouseDown = m_yMousePrev = e.Y;
		}

		/// <summary>
		/// In navigation mode a drag pans by the pointer's movement since the last event: moving
		/// right by 10 pixels lowers the horizontal scroll value by 10, so the map follows the
		/// pointer.
		/// </summary>
		private void FormMain_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (menuItemMapNavigate.Checked)
			{
				if (bMouseDown == true)
				{
					hScrollBar.Value = InRange(hScrollBar, hScrollBar.Value + m_xMousePrev - e.X);
					vScrollBar.Value = InRange(vScrollBar, vScrollBar.Value + m_yMousePrev - e.Y);
					// Repaints at once so the drag follows the pointer without waiting for the
					// timer.
					MyPaint();
				}
			}
			m_xMousePrev = e.X;
			m_yMousePrev = e.Y;

			// A red cross is drawn straight onto the screen at the pointer, outside the back
			// buffer, so the next MyPaint covers it again.
			Graphics dc = this.CreateGraphics();
			DrawCross(dc, e.X, e.Y, Color.Red, 2);
			dc.Dispose();
		}

		/// <summary>
		/// Acts only on taps; a tap on the speed or time label cycles it, a tap on a scroll bar
		/// stops GPS centering, and otherwise the checked mode decides: add a path point, calibrate
		/// from a track or from the current fix, or recenter the map.
		/// </summary>
		private void FormMain_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int nearestpointsindex = -1;
			float dist = float.MaxValue;
			float mindist = float.MaxValue;
			bMouseDown = false;

			Point p = new Point(0, 0);
			
			// A movement of 4 or more pixels on either axis is a drag and ends here with nothing
			// done beyond clearing bMouseDown.
			if (Math.Abs(m_xMouseDown - e.X) < 4 && Math.Abs(m_yMouseDown - e.Y) < 4)
			{
				// lSpeed has zero height, so the hit test spans from 14 pixels above its top to 2
				// pixels below it, scaled by ResK.
				if (menuItemViewSpeed.Checked &&
					m_xMouseDown > lSpeed.Left && m_xMouseDown < lSpeed.Right &&
					// DrawText writes the label above its point
					m_yMouseDown > lSpeed.Top - 14 * ResK && m_yMouseDown < lSpeed.Bottom + 2 * ResK)
				{
					// Cycles 0, 1, 2; the wrap back to 0 returns early, and 1 and 2 fall through
					// to the end of the chain with nothing else to do.
					SpeedInfo++;
					if (SpeedInfo > 2)
					{
						SpeedInfo = 0;
						return;
					}
				}
				else if (menuItemViewDateTime.Checked &&
					m_xMouseDown > lTime.Left && m_xMouseDown < lTime.Right &&
					m_yMouseDown > lTime.Top && m_yMouseDown < lTime.Bottom)
				{
					// Cycles between 0 and 1 in the same way.
					TimeInfo++;
					if (TimeInfo > 1)
					{
						TimeInfo = 0;
						return;
					}
				}
				else
				{
					// A tap on a visible scroll bar means the user is scrolling by hand, so GPS
					// centering is turned off and the tap does nothing else.
					if (hScrollBar.Visible)
					{
						if (m_xMouseDown > hScrollBar.Left && m_xMouseDown < hScrollBar.Right &&
							m_yMouseDown > hScrollBar.Top && m_yMouseDown < hScrollBar.Bottom)
						{
							menuItemMapCenter.Checked = false;
							return;
						}
					}
					if (vScrollBar.Visible)
					{
						if (m_xMouseDown > vScrollBar.Left && m_xMouseDown < vScrollBar.Right &&
							m_yMouseDown > vScrollBar.Top && m_yMouseDown < vScrollBar.Bottom)
						{
							menuItemMapCenter.Checked = false;
							return;
						}
					}

					// Path mode: the tap is turned into map pixels, then into degrees, appended to
					// the path file and added to cpath for drawing.
					if (menuItemMapPathNew.Checked)
					{
						PointF mappos = new PointF(0, 0);
						CPoint cp = new CPoint();
						cp.X = (rectWindow.Left + m_xMouseDown) * zoomk;
						cp.Y = (rectWindow.Top + m_yMouseDown) * zoomk;
						// Needs at least two calibration points; otherwise mappos stays 0, 0.
						MapToGPS(ref mappos, cp.X, cp.Y);
						cp.Longitude = mappos.X;
						cp.Latitude = mappos.Y;

						// Appends longitude, latitude, X and Y in that order; the file is opened
						// and closed for each point, so every tap is on disk at once.
						FileStream fs = new FileStream(CPathFileName, FileMode.Append, FileAccess.Write);
						BinaryWriter bw = new BinaryWriter(fs);
						bw.Write(cp.Longitude);
						bw.Write(cp.Latitude);
						bw.Write(cp.X);
						bw.Write(cp.Y);
						bw.Close();
						fs.Close();
						cpath.Add(cp);
					}
					else if (menuItemMapCalibrateTrack.Checked)
					{
						// Track calibration takes two taps: the first picks the loaded-track point
						// nearest the tap, the second opens the dialog that pairs that point's
						// coordinates with the second tap's map position.
						if (m_CurrMap == 0)
						{
							MessageBox.Show("Map not loaded.");
							return;
						}
						if (track == null)
						{
							MessageBox.Show("Track not loaded.");
							return;
						}
						// Index 0 means no point picked, so a nearest point at index 0 leaves the
						// state as it was and the next tap searches again.
						if (m_NearestTrackPointIndex == 0)
						{
							for (int i = 0; i < track.Length; i++)
							{
								GPSToMap(ref p, track[i].Longitude, track[i].Latitude);
								// Squared distance in map pixels between the track point and the
								// tapped pixel; comparing squares needs no square root.
								dist = (float)(p.X - (m_xMouseDown + rectWindow.Left) * zoomk) * 
									(float)(p.X - (m_xMouseDown + rectWindow.Left) * zoomk) +
									(float)(p.Y - (m_yMouseDown + rectWindow.Top) * zoomk) *
									(float)(p.Y - (m_yMouseDown + rectWindow.Top) * zoomk);

								if (mindist > dist)
								{
									mindist = dist;
									m_NearestTrackPointIndex = i;
								}
							}
						}
						else
						{
							FormCalibration fmCalibration = new FormCalibration();
							
							fmCalibration.Text							= "Add CPoint";
							fmCalibration.btnOK.Text					= "Add";
							fmCalibration.btnDelete.Visible				= false;
							fmCalibration.tbLongitude.Text				= track[m_NearestTrackPointIndex].Longitude.ToString(CultureInfo.InvariantCulture);		
							fmCalibration.tbLatitude.Text				= track[m_NearestTrackPointIndex].Latitude.ToString(CultureInfo.InvariantCulture);
							fmCalibration.tbMapX.Text					= Convert.ToString((rectWindow.Left + m_xMouseDown) * zoomk, CultureInfo.InvariantCulture);
							fmCalibration.tbMapY.Text					= Convert.ToString((rectWindow.Top + m_yMouseDown) * zoomk, CultureInfo.InvariantCulture);

							if (fmCalibration.ShowDialog() == DialogResult.OK)
							{
								// The dialog's text boxes may have been edited, so the point is
								// built from their values parsed with the invariant culture; text
								// that does not parse throws from Convert.
								if (!AddCPoint(Convert.ToInt32(fmCalibration.tbMapX.Text, CultureInfo.InvariantCulture), Convert.ToInt32(fmCalibration.tbMapY.Text, CultureInfo.InvariantCulture), 
										 Convert.ToSingle(fmCalibration.tbLongitude.Text, CultureInfo.InvariantCulture), Convert.ToSingle(fmCalibration.tbLatitude.Text, CultureInfo.InvariantCulture)))
								{
									MessageBox.Show("Cannot add calibration point");
								}
							}
							fmCalibration.Dispose();
							// Clears the pick so the next tap starts a new pair.
							m_NearestTrackPointIndex = 0;
						}
					}
					else if (menuItemMapCalibrateGPS.Checked)
					{
						if (m_CurrMap == 0)
						{
							MessageBox.Show("Map not loaded.");
							return;
						}
						// Looks for a calibration point within 8 map pixels of the tap on both
						// axes; the first match is edited, and no match means a new point.
						for (int i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
						{
							if (Math.Abs(((rectWindow.Left + m_xMouseDown) * zoomk) - map[m_CurrMap - 1].cpoints[i].X) < 8 &&
								Math.Abs(((rectWindow.Top + m_yMouseDown) * zoomk) - map[m_CurrMap - 1].cpoints[i].Y) < 8)
							{
								nearestpointsindex = i;
								break;
							}
						}

						FormCalibration fmCalibration = new FormCalibration();
						
						if (nearestpointsindex == -1)
						{
							fmCalibration.Text							= "Add CPoint";
							fmCalibration.btnOK.Text					= "Add";
							fmCalibration.btnDelete.Visible				= false;
							// With a valid fix the new point takes the current GPS coordinates, so
							// standing at a place and tapping it on the map calibrates that place.
							if (gpsData.Status)
							{
								fmCalibration.tbLongitude.Text				= gpsData.Longitude.ToString(CultureInfo.InvariantCulture);		
								fmCalibration.tbLatitude.Text				= gpsData.Latitude.ToString(CultureInfo.InvariantCulture);
							}
							else
							{
								fmCalibration.tbLongitude.Text				= "";		
								fmCalibration.tbLatitude.Text				= "";
								MessageBox.Show("Invalid GPS data. Please enter valid GPS coordinates manually.");
							}
							fmCalibration.tbMapX.Text					= Convert.ToString((rectWindow.Left + m_xMouseDown) * zoomk, CultureInfo.InvariantCulture);
							fmCalibration.tbMapY.Text					= Convert.ToString((rectWindow.Top + m_yMouseDown) * zoomk, CultureInfo.InvariantCulture);
						}
						else
						{
							fmCalibration.Text							= "Modify/Delete CPoint";
							fmCalibration.btnOK.Text					= "Modify";
							fmCalibration.btnDelete.Visible				= true;
							fmCalibration.tbLongitude.Text				= map[m_CurrMap - 1].cpoints[nearestpointsindex].Longitude.ToString(CultureInfo.InvariantCulture);		
							fmCalibration.tbLatitude.Text				= map[m_CurrMap - 1].cpoints[nearestpointsindex].Latitude.ToString(CultureInfo.InvariantCulture);
							fmCalibration.tbMapX.Text					= map[m_CurrMap - 1].cpoints[nearestpointsindex].X.ToString(CultureInfo.InvariantCulture);
							fmCalibration.tbMapY.Text					= map[m_CurrMap - 1].cpoints[nearestpointsindex].Y.ToString(CultureInfo.InvariantCulture);
						}

						// OK adds or modifies; an Abort result deletes the point found near the
						// tap.
						DialogResult dr = DialogResult.None;
						dr = fmCalibration.ShowDialog();
						if (dr == DialogResult.OK)
						{
							if (nearestpointsindex == -1)
							{
								if (!AddCPoint(Convert.ToInt32(fmCalibration.tbMapX.Text, CultureInfo.InvariantCulture), Convert.ToInt32(fmCalibration.tbMapY.Text, CultureInfo.InvariantCulture), 
										 Convert.ToSingle(fmCalibration.tbLongitude.Text, CultureInfo.InvariantCulture), Convert.ToSingle(fmCalibration.tbLatitude.Text, CultureInfo.InvariantCulture)))
								{
									MessageBox.Show("Cannot add calibration point.");
								}
							}
							else
							{
								if (!EditCPoint(nearestpointsindex, Convert.ToInt32(fmCalibration.tbMapX.Text, CultureInfo.InvariantCulture), Convert.ToInt32(fmCalibration.tbMapY.Text, CultureInfo.InvariantCulture), 
									Convert.ToSingle(fmCalibration.tbLongitude.Text, CultureInfo.InvariantCulture), Convert.ToSingle(fmCalibration.tbLatitude.Text, CultureInfo.InvariantCulture)))
								{
									MessageBox.Show("Cannot edit calibration point.");
								}
							}
						}
						else if (dr == DialogResult.Abort)
						{
							// With nearestpointsindex at -1 nothing is removed and DeleteCPoint
							// returns false.
							if (!DeleteCPoint(nearestpointsindex))
							{
								MessageBox.Show("Cannot delete calibration point.");
							}
						}
						fmCalibration.Dispose();
					}
					else if (menuItemMapNavigate.Checked)
					{
						// A navigation tap recenters on the tapped point: with a 240-pixel width,
						// a tap at x 200 adds 200 - 120 = 80 to the horizontal scroll value.
						hScrollBar.Value = InRange(hScrollBar, hScrollBar.Value + m_xMouseDown - m_cxClientSize / 2);
						vScrollBar.Value = InRange(vScrollBar, vScrollBar.Value + m_yMouseDown - m_cyClientSize / 2);
					}
				}
			}
		}

		/// <summary>
		/// Appends a calibration point to the current map by copying the array into a list and back
		/// one element longer, then saves all maps and drops the cached track pixels, since every
		/// conversion may change. With no current map it does nothing and returns true; false means
		/// the new array did not come out one longer.
		/// </summary>
		private bool AddCPoint(int x, int y, float longitude, float latitude)
		{
			int i;
			int numcpoints = 0;

			ArrayList al = new ArrayList();
			if (m_CurrMap != 0)
			{
				CPoint cp = new CPoint();
				cp.X = x;
				cp.Y = y;
				cp.Longitude = longitude;
				cp.Latitude = latitude;

				// Count before the change, used to check the rebuilt array.
				numcpoints = map[m_CurrMap - 1].cpoints.Length;
				// make temp arraylist and fill it with all exist cpoints
				for (i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
				{
					al.Add(map[m_CurrMap - 1].cpoints[i]);
				}
				// add new cpoint to arraylist
				al.Add(cp);

				// copy arraylist back to array
				map[m_CurrMap - 1].cpoints = new CPoint[al.Count];
				i = 0;
				foreach (CPoint temp in al)
				{
					map[m_CurrMap - 1].cpoints[i] = temp;
					i++;
				}

				// check number of current cpoints with saved
				if (map[m_CurrMap - 1].cpoints.Length == numcpoints + 1)
				{
					// NumCPoints is kept equal to cpoints.Length, since GPSToMap tests NumCPoints
					// and MapToGPS tests the length.
					map[m_CurrMap - 1].NumCPoints = map[m_CurrMap - 1].cpoints.Length;
					// recalculate map constant
					m_MapK.X = 0f;
					// save new cpoints to file
					SaveMaps();
					// and invalidate track points
					trackMapPointsLoaded = null;
					return true;
				}
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Overwrites one calibration point of the current map in place, which works because CPoint
		/// is a value type stored in the array; it expects a current map and a valid index, and it
		/// always returns true.
		/// </summary>
		private bool EditCPoint(int index, int x, int y, float longitude, float latitude)
		{
			map[m_CurrMap - 1].cpoints[index].X = x;
			map[m_CurrMap - 1].cpoints[index].Y = y;
			map[m_CurrMap - 1].cpoints[index].Longitude = longitude;
			map[m_CurrMap - 1].cpoints[index].Latitude = latitude;
			// recalculate map constant
			m_MapK.X = 0f;
			// save new cpoints to file
			SaveMaps();
			// and invalidate track points
			trackMapPointsLoaded = null;
			return true;
		}
		
		/// <summary>
		/// Removes the point at index by copying every other point into a list and back; an index
		/// outside the array removes nothing, so the count check fails and it returns false without
		/// saving.
		/// </summary>
		private bool DeleteCPoint(int index)
		{
			int i;
			int numcpoints = 0;

			ArrayList al = new ArrayList();
			if (m_CurrMap != 0)
			{
				numcpoints = map[m_CurrMap - 1].cpoints.Length;
				// make temp arraylist and fill it with all exist cpoints
				for (i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
				{
					if (i != index)
					{
						al.Add(map[m_CurrMap - 1].cpoints[i]);
					}
				}
				// copy arraylist back to array
				map[m_CurrMap - 1].cpoints = new CPoint[al.Count];
				i = 0;
				foreach (CPoint temp in al)
				{
					map[m_CurrMap - 1].cpoints[i] = temp;
					i++;
				}

				// check number of current cpoints with saved
				if (map[m_CurrMap - 1].cpoints.Length == numcpoints - 1)
				{
					map[m_CurrMap - 1].NumCPoints = map[m_CurrMap - 1].cpoints.Length;
					// recalculate map constant
					m_MapK.X = 0f;
					// save new cpoints to file
					SaveMaps();
					// and invalidate track points
					trackMapPointsLoaded = null;
					return true;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Toggles following the GPS position; Navigate reads the check mark on each tick.
		/// </summary>
		private void menuItemMapCenter_Click(object sender, System.EventArgs e)
		{
			if (menuItemMapCenter.Checked)
			{
				menuItemMapCenter.Checked = false;
			}
			else
			{
				menuItemMapCenter.Checked = true;
			}
		}

		/// <summary>
		/// Runs on a background thread started by MyPaint: it first frees least-recently-drawn
		/// tiles until PInvoke reports at least 5000000 available, then loads every tile marked
		/// bLoadRequired from its file, downloading it next to a neighbor tile when the file cannot
		/// be opened.
		/// </summary>
		public void loadThread()
		{
			while (true)
			{
				m_AvailableMemory = PInvoke.GetAvailablePhysicalMemory();
				if (m_AvailableMemory >= 5000000)
				{
					break;
				}
				// DisposeMaps returns false only when it throws; the loader then stops freeing and
				// goes on loading. The 100 ms pauses give the memory reading time to change.
				if (!DisposeMaps(false))
				{
					MessageBox.Show("Cannot dispose maps");
					break;
				}
				System.Threading.Thread.Sleep(100);
			}
			try 
			{
				// Walks the whole grid; tiles that MyPaint did not mark are left alone.
				for (int i = bmpImages.GetLowerBound(0); i <= bmpImages.GetUpperBound(0); i++)
				{
					for (int j = bmpImages.GetLowerBound(1); j <= bmpImages.GetUpperBound(1); j++)
					{
						if (bmpImages[i, j].bLoadRequired)
						{
							string bmpImageFileName = m_AppPath + "_maps\\" + 
								map[m_CurrMap - 1].MapCode + 					"\\" +
								map[m_CurrMap - 1].MapLastZoomLevel +			"\\" +
								map[m_CurrMap - 1].partfilenames[i, j];

							try
							{
								// GDI+ opens the file itself, so the path takes this system's separator
								bmpImages[i, j].bmp = new Bitmap(bmpImageFileName.Replace('\\', Path.DirectorySeparatorChar));
								// Cleared only after a successful load, so a failed tile is tried
								// again on a later run.
								bmpImages[i, j].bLoadRequired = false;
							}
							catch
							{
								try
								{
									// The four neighbor names are read left, above, right and
									// below; an index outside the grid throws and is caught,
									// leaving that name empty.
									float lat = 0f;
									float lon = 0f;
									int ph = 0;
									int pv = 0;

									string s1 = "";
									try
									{
										s1 = map[m_CurrMap - 1].partfilenames[i - 1, j];
									}
									catch
									{
									}
									string s2 = "";
									try
									{
										s2 = map[m_CurrMap - 1].partfilenames[i, j - 1];
									}
									catch
									{
									}
									string s3 = "";
									try
									{
										s3 = map[m_CurrMap - 1].partfilenames[i + 1, j];
									}
									catch
									{
									}
									string s4 = "";
									try
									{
										s4 = map[m_CurrMap - 1].partfilenames[i, j + 1];
									}
									catch
									{
									}

									if (s1 == null) s1 = "";
									if (s2 == null) s2 = "";
									if (s3 == null) s3 = "";
									if (s4 == null) s4 = "";

									// The first usable neighbor wins; ph and pv are set by the
									// side it is on, 1 for the left or upper neighbor and -1 for
									// the right or lower one, and they go to DownloadMap with that
									// neighbor's center.
									string[] ss = null;
									if (s1 != "" && s1 != null && s1 != "null")
									{
										ss = s1.Split('_');
										ph = 1;
										pv = 0;
									}
									else if (s2 != "" && s2 != null && s2 != "null")
									{
										ss = s2.Split('_');
										ph = 0;
										pv = 1;
									}
									else if (s3 != "" && s3 != null && s3 != "null")
									{
										ss = s3.Split('_');
										ph = -1;
										pv = 0;
									}
									else if (s4 != "" && s4 != null && s4 != "null")
									{
										ss = s4.Split('_');
										ph = 0;
										pv = -1;
									}

									// Tile names are split on '_'; fields 1 and 2 are read as the
									// neighbor's center latitude and longitude.
									if (ss != null)
									{
										lat = Convert.ToSingle(ss[1], CultureInfo.InvariantCulture);
										lon = Convert.ToSingle(ss[2], CultureInfo.InvariantCulture);
									}

									// With no usable neighbor, ph and pv stay 0 and the throw
									// below hands the failure to the placeholder branch.
									if (ph != 0 || pv != 0)
									{
										string s = DownloadMap(lat, lon, zoomlevel, ph, pv);
										// The downloaded name is stored in the grid, so SaveMaps
										// writes it and later runs load the file directly.
										map[m_CurrMap - 1].partfilenames[i, j] = s;
										string[] s12 = s.Split('_');

										bmpImageFileName =
											m_AppPath + "_maps\\" + 
											map[m_CurrMap - 1].MapCode + 					"\\" +
											map[m_CurrMap - 1].MapLastZoomLevel +			"\\" +
											map[m_CurrMap - 1].partfilenames[i, j];

										bmpImages[i, j].bmp = new Bitmap(bmpImageFileName.Replace('\\', Path.DirectorySeparatorChar));
										bmpImages[i, j].bLoadRequired = false;

										// Each downloaded tile adds two calibration points: its
										// center, from fields 1 and 2, and its top-left corner,
										// from fields 3 and 4, placed for 400-pixel tiles as
										// DownloadMap requests; for the tile at column 2, row 0
										// they land at 1000, 200 and at 800, 0.
										AddCPoint((i * 400) + 200, (j * 400) + 200, 
											Convert.ToSingle(s12[2], CultureInfo.InvariantCulture), 
											Convert.ToSingle(s12[1], CultureInfo.InvariantCulture));

										AddCPoint((i * 400), (j * 400), 
											Convert.ToSingle(s12[4], CultureInfo.InvariantCulture), 
											Convert.ToSingle(s12[3], CultureInfo.InvariantCulture));
									}
									else
									{
										throw;
									}
								}
								catch 
								{
									try
									{
										// Any failure leaves a white placeholder tile saying the
										// part is downloading, still marked bLoadRequired, so a
										// later paint starts another attempt.
										bmpImages[i, j].bmp = new Bitmap(map[m_CurrMap - 1].MapPartResX, map[m_CurrMap - 1].MapPartResY);
										Graphics dc = Graphics.FromImage(bmpImages[i, j].bmp);
										dc.Clear(Color.White);
										DrawText(dc, "Downloading map part... Please wait...", map[m_CurrMap - 1].MapPartResX / 4, map[m_CurrMap - 1].MapPartResY / 2, Color.Black, 8);
										bmpImages[i, j].bLoadRequired = true;
									}
									catch
									{
										// If even the placeholder cannot be made, one
										// least-recently-drawn tile is freed.
										DisposeMaps(false);
									}
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			// Reached on every path, including an exception from the outer loop, so one loader
			// never blocks the next.
			bLoadingMaps = false;
		}

		/// <summary>
		/// Draws one frame into the back buffer in layers (tiles, calibration points, other users,
		/// path, GPS cross, current and loaded tracks, then the status labels) and copies it to the
		/// screen. Each timer tick, Paint, drags and SetMap call it; it also decides when
		/// loadThread runs and adapts TrackSampleSize to the last tick's time.
		/// </summary>
		private void MyPaint()
		{
			int i;
			Rectangle r1;
			Graphics dc;
			bool bLoadRequired = false;

			// The back buffer follows the client size; with a zero size nothing is drawn at all.
			if (bmpBackbuffer == null)
			{
				if (m_cxClientSize > 0 && m_cyClientSize > 0)
				{
					bmpBackbuffer = new Bitmap(m_cxClientSize, m_cyClientSize);
				}
			}
			else if (bmpBackbuffer.Width != m_cxClientSize || bmpBackbuffer.Height != m_cyClientSize)
			{
				try
				{
					bmpBackbuffer.Dispose();
					bmpBackbuffer = null;
				}
				catch
				{
				}
				if (m_cxClientSize > 0 && m_cyClientSize > 0)
				{
					bmpBackbuffer = new Bitmap(m_cxClientSize, m_cyClientSize);
				}
			}
			
			if (bmpBackbuffer != null)
			{ 
				dc = Graphics.FromImage(bmpBackbuffer);
				dc.Clear(Color.White);
				if (m_CurrMap != 0 && bmpImages != null)
				{
					#region draw map
					for (int j = bmpImages.GetLowerBound(0); j <= bmpImages.GetUpperBound(0); j++)
					{
						for (int k = bmpImages.GetLowerBound(1); k <= bmpImages.GetUpperBound(1); k++)
						{
							// Tile rectangle in map pixels: tile (2, 1) of 400-pixel tiles covers
							// 800 to 1200 across and 400 to 800 down.
							r1 = new Rectangle(j * map[m_CurrMap-1].MapPartResX, 
								k * map[m_CurrMap-1].MapPartResY, 
								map[m_CurrMap-1].MapPartResX, 
								map[m_CurrMap-1].MapPartResY);

							// Only tiles that meet the view are drawn or requested, so off-screen
							// tiles are never loaded.
							if (rectWindow.IntersectsWith(r1))
							{
								Rectangle r = new Rectangle(0, 0, map[m_CurrMap - 1].MapPartResX, map[m_CurrMap - 1].MapPartResY);
								// A visible tile with no bitmap, or still waiting, is marked for
								// the loader, whose run covers every marked tile.
								if (bmpImages[j, k].bmp == null || bmpImages[j, k].bLoadRequired)
								{
									bmpImages[j, k].bLoadRequired = true;
									bLoadRequired = true;
								}

								try
								{
									if (bmpImages[j, k].bmp != null)
									{
										dc.DrawImage(
											bmpImages[j, k].bmp, 
											r1.Left - rectWindow.Left,
											r1.Top - rectWindow.Top,
											r, 
											GraphicsUnit.Pixel
											);
										// Time of the last draw, which DisposeMaps uses to free
										// the least recently drawn tile first; 0 means not drawn
										// since it was loaded or freed.
										bmpImages[j, k].lastaccesstime = Environment.TickCount;
									}
								}
								catch
								{
									MessageBox.Show("Cannot draw");
									return;
								}
							}
						}
					}
					// One loader at a time, at below-normal priority so drawing and input stay
					// responsive; bLoadingMaps is set here on the UI thread before the thread
					// starts, so the next frame cannot start a second one.
					if (bLoadRequired && !bLoadingMaps)
					{
						bLoadingMaps = true;
						Thread thread = new Thread(new ThreadStart(this.loadThread));
						thread.Priority = ThreadPriority.BelowNormal;
						thread.Start();
					}
					#endregion

					#region draw calibrate points
					// draw calibration points
					if (menuItemMapShowCalibratePoints.Checked && map[m_CurrMap-1].NumCPoints > 0)
					{
						// Calibration points are drawn only when strictly inside the client area.
						for (i = 0; i < map[m_CurrMap-1].cpoints.Length; i++)
						{
							if (map[m_CurrMap-1].cpoints[i].X / zoomk - rectWindow.Left > 0 && 
								map[m_CurrMap-1].cpoints[i].X / zoomk - rectWindow.Left < m_cxClientSize &&
								map[m_CurrMap-1].cpoints[i].Y / zoomk - rectWindow.Top > 0 && 
								map[m_CurrMap-1].cpoints[i].Y / zoomk - rectWindow.Top < m_cyClientSize)
							{
								DrawCircle(dc,
									map[m_CurrMap-1].cpoints[i].X / zoomk - rectWindow.Left, 
									map[m_CurrMap-1].cpoints[i].Y / zoomk - rectWindow.Top, 
									Color.Green, 2);
							}
						}
					}
					#endregion

					#region draw friends
					Point mappos;
					User u;
					if (users != null)
					{
						// The lock keeps EndReceiveData from clearing or filling users while they
						// are drawn.
						lock(users)
						{
							// draw friends
							if (menuItemMapViewUsers.Checked && users != null)
							{
								mappos= new Point(0, 0);
								for (int ii = 0; ii < users.Count; ii++)
								{
									u = (User)users[ii];
									// A user with longitude or latitude 0 is taken to have no
									// position and is not drawn.
									if (u.Longitude != 0 && u.Latitude != 0)
									{
										GPSToMap(ref mappos, u.Longitude, u.Latitude);
										DrawCircle(dc, 
											mappos.X / zoomk - rectWindow.Left, 
											mappos.Y / zoomk - rectWindow.Top, 
											Color.Black, 2);
										// Distance -1 means it was not computed, so only the login
										// is shown.
										if (u.Distance != -1)
										{
											DrawText(dc, u.Login + " (" + 
												GPSLib.DistanceToString(u.Distance, m_MeteringSystem) + ")", 
												mappos.X / zoomk - rectWindow.Left, 
												mappos.Y / zoomk - rectWindow.Top, 
												Color.Black, 8);
										}
										else
										{
											DrawText(dc, u.Login, 
												mappos.X / zoomk - rectWindow.Left, 
												mappos.Y / zoomk - rectWindow.Top, 
												Color.Black, 8);
										}
									}
								}
							}
						}
					}
					#endregion

					#region draw path
					if (menuItemMapPathShow.Checked && cpath != null)
					{
						Point p1 = new Point(0, 0);
						Point p2 = new Point(0, 0);
						CPoint prevcp = new CPoint();
						float spath = 0;
						
						Pen penpath = new Pen(Color.Maroon, 3);
						for (i = 0; i < cpath.Count; i++)
						{
							CPoint cpoint = (CPoint) cpath[i];
							GPSToMap(ref p1, cpoint.Longitude, cpoint.Latitude);
							// The first point only sets p2; after it each segment is drawn and
							// labeled with the running total, so legs of 100 and 250 label the
							// third point 350 in the chosen units.
							if (p2.X != 0 || p2.Y != 0)
							{
								dc.DrawLine(penpath, p2.X / zoomk - rectWindow.Left, p2.Y / zoomk - rectWindow.Top, 
									                 p1.X / zoomk - rectWindow.Left, p1.Y / zoomk - rectWindow.Top);

								spath += (float)GPSLib.GPSDistance(
									cpoint.Longitude, 
									cpoint.Latitude, 
									prevcp.Longitude, 
									prevcp.Latitude);

								DrawText(dc, GPSLib.DistanceToString(spath, m_MeteringSystem), p1.X / zoomk - rectWindow.Left, p1.Y / zoomk - rectWindow.Top, Color.Maroon, 8);
							}
							p2.X = p1.X;
							p2.Y = p1.Y;
							prevcp = cpoint;
						}
						penpath.Dispose();
					}
					#endregion

					#region draw current GPS position
					// Red cross while the fix is valid, yellow at the last known position
					// otherwise.
					if (gpsData.Status)
						DrawCross(dc, 
							currpos.X / zoomk - rectWindow.Left, 
							currpos.Y / zoomk - rectWindow.Top, 
							Color.Red, 3);
					else
						DrawCross(dc, 
							currpos.X / zoomk - rectWindow.Left, 
							currpos.Y / zoomk - rectWindow.Top, 
							Color.Yellow, 3);

					#endregion

					#region calculate sampling factor
					// Sampling feedback: a tick under 300 ms draws more points next time, down to
					// every point, and one over 500 ms draws fewer; between the two nothing
					// changes.
					if ((menuItemMapTrackShow.Checked && ctrack != null) || 
						(menuItemMapTrackShow.Checked && track != null))
					{
						if (ProcessingTime < 300 && TrackSampleSize > 1)
						{
							TrackSampleSize--;
						}
						else if (ProcessingTime > 500)
						{
							TrackSampleSize++;
						}
					}
					#endregion

					#region draw current track
					if (menuItemMapTrackShow.Checked && ctrack != null)
					{
						Point p1 = new Point(0, 0);
						Point p2 = new Point(0, 0);

						Pen penctrack = new Pen(Color.Green, 3);
						// Map pixels of the recorded track are built once after a map change,
						// keeping only points inside the map that differ from the point before;
						// WriteTrack extends the list afterwards.
						if (trackMapPointsCurrent == null)
						{
							trackMapPointsCurrent = new ArrayList();
							// deliver and save gps coords to map points
							foreach (Track t in ctrack)
							{
								GPSToMap(ref p1, t.Longitude, t.Latitude);
								if (p1 != p2 && p1.X >= 0 && p1.Y >= 0 && 
									p1.X < map[m_CurrMap - 1].MapPartsX * map[m_CurrMap - 1].MapPartResX && 
									p1.Y < map[m_CurrMap - 1].MapPartsY * map[m_CurrMap - 1].MapPartResY)
								{
									trackMapPointsCurrent.Add(p1);
								}
								p2 = p1;
							}
						}
						// calculate track sampling
						i = 0;
						// Draws every TrackSampleSize-th point joined by lines, e.g. points 0, 3,
						// 6 and so on with a size of 3; a p2 with X 0 is taken as having no
						// earlier point.
						foreach (Point p in trackMapPointsCurrent)
						{
							// draw only sampled points
							if (i == 0)
							{						
								if (p2.X != 0)
								{
									dc.DrawLine(penctrack, 
										p2.X / zoomk - rectWindow.Left, 
										p2.Y / zoomk - rectWindow.Top, 
										p.X / zoomk - rectWindow.Left, 
										p.Y / zoomk - rectWindow.Top);
								}
								p2 = p;
							}
							i++;
							if (i == TrackSampleSize)
							{
								i = 0;
							}
						}
						penctrack.Dispose();
					}
					#endregion

					#region draw track
					if (menuItemMapTrackShow.Checked && track != null)
					{
						Point p1 = new Point(0, 0);
						Point p2 = new Point(0, 0);
						Pen pentrack = new Pen(Color.Red, 3);
						
						// Same cache for the loaded track, rebuilt after a load, a calibration
						// change or a map change.
						if (trackMapPointsLoaded == null)
						{
							// deliver and save gps coords to map points
							trackMapPointsLoaded = new ArrayList();
							for (i = 0; i < track.Length; i++)
							{
								GPSToMap(ref p1, track[i].Longitude, track[i].Latitude);
								if (p1 != p2 && p1.X >= 0 && p1.Y >= 0 && 
									p1.X < map[m_CurrMap - 1].MapPartsX * map[m_CurrMap - 1].MapPartResX && 
									p1.Y < map[m_CurrMap - 1].MapPartsY * map[m_CurrMap - 1].MapPartResY)
								{
									trackMapPointsLoaded.Add(p1);
								}
								p2 = p1;
							}
						}

						// calculate track sampling
						i = 0;
						p2 = new Point(0, 0);
						foreach (Point p in trackMapPointsLoaded)
						{
							// draw only sampled points
							if (i == 0)
							{
								if (p2.X != 0)
								{
									dc.DrawLine(pentrack, 
										p2.X / zoomk - rectWindow.Left, 
										p2.Y / zoomk - rectWindow.Top, 
										p.X / zoomk - rectWindow.Left, 
										p.Y / zoomk - rectWindow.Top);
								}
								p2 = p;
							}
							i++;
							if (i == TrackSampleSize)
							{
								i = 0;
							}
						}
						pentrack.Dispose();
						
						// Purple marker with the track's highest speed, at the point found when
						// the track was loaded.
						GPSToMap(ref p1, track[m_TrackMaxSpeedIndex].Longitude, track[m_TrackMaxSpeedIndex].Latitude);
						if (p1.X / zoomk - rectWindow.Left > 0 && 
							p1.X / zoomk - rectWindow.Left < m_cxClientSize &&
							p1.Y / zoomk - rectWindow.Top > 0 && 
							p1.Y / zoomk - rectWindow.Top < m_cyClientSize)
						{
							DrawCircle(dc, 
								p1.X / zoomk - rectWindow.Left, 
								p1.Y / zoomk - rectWindow.Top, 
								Color.Purple, 2);
							DrawText(dc, 
								GPSLib.SpeedToString(m_TrackMaxSpeed, m_MeteringSystem),  
								p1.X / zoomk - rectWindow.Left, 
								p1.Y / zoomk - rectWindow.Top, 
								Color.Purple, 10);
						}

						// The point picked by the first track-calibration tap is circled; index 0
						// is never marked, as it means none is picked.
						if (m_NearestTrackPointIndex > 0)
						{
							GPSToMap(ref p1, track[m_NearestTrackPointIndex].Longitude, track[m_NearestTrackPointIndex].Latitude);
							if (p1.X - rectWindow.Left > 0 && 
								p1.X - rectWindow.Left < m_cxClientSize &&
								p1.Y - rectWindow.Top > 0 && 
								p1.Y - rectWindow.Top < m_cyClientSize)
							{
								DrawCircle(dc, 
									p1.X / zoomk - rectWindow.Left, 
									p1.Y / zoomk - rectWindow.Top, 
									Color.Firebrick, 2);
							}
						}
					}
					#endregion
				}

				#region draw GPS icon
				// The G in the corner shows GPS state: dark gray when GPS is off, green with a fix
				// on an open port, yellow when valid NMEA arrives without a fix, red with no fix
				// otherwise; the coordinate, time and speed labels appear only with a fix.
				if (m_GPSEnabled)
				{
					if (gpsData.Status && gl.PortOpened)
					{
						// draw labels
						if (menuItemViewCoordinates.Checked)
						{
							DrawText(dc, "Lat: " + gpsData.LatitudeString + 
								" Lon: " + gpsData.LongitudeString,
								lCoords.X, lCoords.Y, Color.Black, 10);
						}
						if (menuItemViewDateTime.Checked)
						{
							DrawText(dc, gpsData.TimeGPS.ToString("dd/MM/yyyy HH:mm.ss"),
								lTime.X, lTime.Y, Color.Black, 10);
						}
						if (menuItemViewSpeed.Checked)
						{
							if (SpeedInfo == 0)
							{
								DrawText(dc, "Cur: " + GPSLib.SpeedToString(gpsData.Speed, m_MeteringSystem), 
									lSpeed.X, lSpeed.Y, Color.Black, 10);
							}
							else if (SpeedInfo == 1)
							{
								DrawText(dc, "Max: " + GPSLib.SpeedToString(MaxSpeed, m_MeteringSystem), 
									lSpeed.X, lSpeed.Y, Color.Black, 10);
							}
							else if (SpeedInfo == 2)
							{
								DrawText(dc, "Avg: " + GPSLib.SpeedToString(AvgSpeed, m_MeteringSystem), 
									lSpeed.X, lSpeed.Y, Color.Black, 10);
							}
						}
						DrawText(dc, "G", 0, m_cyClientSize - 30, Color.Green, 10);
					}
					else
					{
						if (gpsData.Status == false && gl.PortOpened && gl.ValidNmea)
						{
							DrawText(dc, "G", 0, m_cyClientSize - 30, Color.Yellow, 10);
						}
						else if (gpsData.Status == false)
						{
							DrawText(dc, "G", 0, m_cyClientSize - 30, Color.Red, 10);
						}
					}
				}
				else
				{
					DrawText(dc, "G", 0, m_cyClientSize - 30, Color.DarkGray, 10);
				}
				#endregion

				#region debug info
				// Debug line: available memory, the last tick's time in ms and the track sampling
				// size.
				DrawText(dc, 
					m_AvailableMemory + " - " + 
					ProcessingTime + " - " + 
					TrackSampleSize,
					lDebug.X, lDebug.Y, Color.Black, 10);
				#endregion

				dc.Dispose();
				// The finished frame goes to the screen in one DrawImage, so the layers are never
				// seen half drawn.
				Graphics dc1 = this.CreateGraphics();
				dc1.DrawImage(bmpBackbuffer, 0, 0);
				dc1.Dispose();
			}
		}
			
		/// <summary>
		/// Grows the current map's tile grid at one edge and rebuilds the view. Right and bottom
		/// add two empty cells at the far end; left adds five columns and top two rows at the
		/// start, moving every calibration point and the stored center by the same number of tiles
		/// so pixel coordinates still match the ground. New cells hold null names, which loadThread
		/// downloads next to a neighbor.
		/// </summary>
		private bool AddMapPart(int partpos)
		{
			int counter = 0;
			
			// The grid must not change under a running loader, so this waits for up to 30
			// one-second sleeps on the calling thread, then gives up with false.
			while (bLoadingMaps)
			{
				System.Threading.Thread.Sleep(1000);
				counter++;
				if (counter == 30)
				{
					return false;
				}
			}

			if (partpos == (int)PartPosEnum.Right)
			{
				map[m_CurrMap - 1].MapPartsX = map[m_CurrMap - 1].MapPartsX + 2;
				// copy map parts' filenames
				string[,] temppartfilenames = new string[map[m_CurrMap - 1].MapPartsX, map[m_CurrMap - 1].MapPartsY];
				for (int i = 0; i < map[m_CurrMap - 1].MapPartsX - 2; i++)
				{
					for (int j = 0; j < map[m_CurrMap - 1].MapPartsY; j++)
					{
						temppartfilenames[i, j] = map[m_CurrMap - 1].partfilenames[i,j];
					}
				}
				map[m_CurrMap - 1].partfilenames = temppartfilenames;
				// SetMap discards all tile bitmaps and builds a grid of the new size, so every
				// visible tile is loaded again.
				SetMap(m_CurrMap);
			}
			else if (partpos == (int)PartPosEnum.Bottom)
			{
				map[m_CurrMap - 1].MapPartsY = map[m_CurrMap - 1].MapPartsY + 2;
				// copy map parts' filenames
				string[,] temppartfilenames = new string[map[m_CurrMap - 1].MapPartsX, map[m_CurrMap - 1].MapPartsY];
				for (int i = 0; i < map[m_CurrMap - 1].MapPartsX; i++)
				{
					for (int j = 0; j < map[m_CurrMap - 1].MapPartsY - 2; j++)
					{
						temppartfilenames[i, j] = map[m_CurrMap - 1].partfilenames[i,j];
					}
				}
				map[m_CurrMap - 1].partfilenames = temppartfilenames;
				SetMap(m_CurrMap);
			}
			else if (partpos == (int)PartPosEnum.Left)
			{
				map[m_CurrMap - 1].MapPartsX = map[m_CurrMap - 1].MapPartsX + 5;

				for (int i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
				{
					// With 400-pixel tiles a calibration point at X 600 moves to 600 + 2000 =
					// 2600, matching old column 0 becoming column 5.
					map[m_CurrMap - 1].cpoints[i].X = map[m_CurrMap - 1].cpoints[i].X + (map[m_CurrMap - 1].MapPartResX * 5);
				}

				// copy map parts' filenames
				string[,] temppartfilenames = new string[map[m_CurrMap - 1].MapPartsX, map[m_CurrMap - 1].MapPartsY];
				for (int i = 5; i < map[m_CurrMap - 1].MapPartsX; i++)
				{
					for (int j = 0; j < map[m_CurrMap - 1].MapPartsY; j++)
					{
						temppartfilenames[i, j] = map[m_CurrMap - 1].partfilenames[i - 5, j];
					}
				}
				map[m_CurrMap - 1].MapLastPosX			= map[m_CurrMap - 1].MapLastPosX + (map[m_CurrMap - 1].MapPartResX * 5);
				map[m_CurrMap - 1].partfilenames		= temppartfilenames;
				SetMap(m_CurrMap);
			}
			else if (partpos == (int)PartPosEnum.Top)
			{
				map[m_CurrMap - 1].MapPartsY = map[m_CurrMap - 1].MapPartsY + 2;

				for (int i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
				{
					// The same shift by two rows: Y 600 becomes 1400.
					map[m_CurrMap - 1].cpoints[i].Y = map[m_CurrMap - 1].cpoints[i].Y + (map[m_CurrMap - 1].MapPartResY * 2);
				}

				// copy map parts' filenames
				string[,] temppartfilenames = new string[map[m_CurrMap - 1].MapPartsX, map[m_CurrMap - 1].MapPartsY];
				for (int i = 0; i < map[m_CurrMap - 1].MapPartsX; i++)
				{
					for (int j = 2; j < map[m_CurrMap - 1].MapPartsY; j++)
					{
						temppartfilenames[i, j] = map[m_CurrMap - 1].partfilenames[i, j - 2];
					} 
				}
				map[m_CurrMap - 1].MapLastPosY = map[m_CurrMap - 1].MapLastPosY + (map[m_CurrMap - 1].MapPartResY * 2);
				map[m_CurrMap - 1].partfilenames = temppartfilenames;
				SetMap(m_CurrMap);
			}
			return true;
		}

		/// <summary>
		/// Sends lat, lon, zoom, ph and pv to the service, which answers with a tile file name; the
		/// file is then fetched from the service's cache folder and written under _maps\&lt;map
		/// code&gt;\&lt;zoom&gt;. Returns the name, or an empty string when the answer or the
		/// download fails.
		/// </summary>
		private string DownloadMap(float lat, float lon, int zoom, int ph, int pv)
		{
			string s = "";

			s = Inet.Get(
				"i.aspx?" +
				"a=gm" + 
				"&lat=" + lat.ToString(CultureInfo.InvariantCulture) + 
				"&lon=" + lon.ToString(CultureInfo.InvariantCulture) + 
				"&w=400&h=400&z=" + zoom + 
				"&ph=" + ph + "&pv=" + pv +
				"&s=r"
				);

			// The name becomes part of a local path, so only a plain file name is accepted: empty,
			// ".", ".." and any name with a slash, backslash or colon are refused.
			if (s == null || s == "" || s == "." || s == ".." ||
				s.IndexOfAny(new char[] { '\\', '/', ':' }) >= 0)
			{
				return "";
			}
			
			byte[] b = Inet.GetFile("cache/" + s);
			if (b != null)
			{
				// Written into the folder of the zoom passed in, which callers set to the zoom
				// level of the map being filled.
				string fname = m_AppPath + "_maps\\" + 
					map[m_CurrMap-1].MapCode + 					"\\" +
					zoom +					"\\" +
					s;

				BinaryWriter bw = new BinaryWriter(File.Create(fname));
				bw.Write(b);
				bw.Close();

				return s;
			}
			return "";
		}

		/// <summary>
		/// Frees tile bitmaps: with action true every loaded tile, with false only the one drawn
		/// least recently, judged by the smallest nonzero lastaccesstime. It returns false only
		/// when something throws, such as there being no tile grid yet, and true even when there
		/// was nothing to free.
		/// </summary>
		private bool DisposeMaps(bool action)	// action false - dispose least recently used part, true - dispose all parts
		{
			int removei = 0, removej = 0;
			int mintime = int.MaxValue;

			if (action)
			{
				try
				{
					for (int i = bmpImages.GetLowerBound(0); i <= bmpImages.GetUpperBound(0); i++)
					{
						for (int j = bmpImages.GetLowerBound(1); j <= bmpImages.GetUpperBound(1); j++)
						{
							if (bmpImages[i, j].bmp != null)
							{
								bmpImages[i, j].bmp.Dispose();
								bmpImages[i, j].bmp = null;
								bmpImages[i, j].lastaccesstime = 0;
							}
						}
					}
				}
				catch
				{
					return false;
				}
			}
			else
			{
				try
				{
					for (int i = bmpImages.GetLowerBound(0); i <= bmpImages.GetUpperBound(0); i++)
					{
						for (int j = bmpImages.GetLowerBound(1); j <= bmpImages.GetUpperBound(1); j++)
						{
							// Tiles with time 0 were not drawn since loading or are freed already,
							// so they are not candidates.
							if (mintime > bmpImages[i, j].lastaccesstime && bmpImages[i, j].lastaccesstime != 0)
							{
								mintime = bmpImages[i, j].lastaccesstime;
								removei = i;
								removej = j;
							}
						}
					}
					if (mintime < int.MaxValue && bmpImages[removei, removej].bmp != null)
					{
						bmpImages[removei, removej].bmp.Dispose();
						bmpImages[removei, removej].bmp = null;
						bmpImages[removei, removej].lastaccesstime = 0;
					}
				}
				catch
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Cross reaching 6 pixels each way from the point, scaled by ResK, with the line width
		/// scaled too.
		/// </summary>
		private void DrawCross(Graphics dc, int x, int y, Color color, float width)
		{
			Pen pen = new Pen(color, width * ResK);
			dc.DrawLine(pen, x - 6 * ResK, y, x + 6 * ResK, y);
			dc.DrawLine(pen, x, y - 6 * ResK, x, y + 6 * ResK);
			pen.Dispose();
		}

		/// <summary>
		/// Ring 10 pixels across with a 2-pixel dot at its center, both scaled by ResK; the pen
		/// width is not scaled.
		/// </summary>
		private void DrawCircle(Graphics dc, int x, int y, Color color, float width)
		{
			Pen pen = new Pen(color, width);
			dc.DrawEllipse(pen, x - 5 * ResK, y - 5 * ResK, 10 * ResK, 10 * ResK);
			dc.DrawEllipse(pen, x - 1 * ResK, y - 1 * ResK, 2 * ResK, 2 * ResK);
			pen.Dispose();
		}

		private void DrawPoint(Graphics dc, int x, int y, Color color)
		{
			Pen pen = new Pen(color, 2);
			dc.DrawEllipse(pen, x - 1 * ResK, y - 1 * ResK, 2 * ResK, 2 * ResK);
			pen.Dispose();
		}

		/// <summary>
		/// Bold Arial; the text starts 6 pixels right of and 14 pixels above the anchor, times
		/// ResK, so it sits beside the mark drawn at that point.
		/// </summary>
		private void DrawText(Graphics dc, string text, int x, int y, Color color, int textsize)
		{
			SolidBrush brush = new SolidBrush(color);
			Font arialFont = new Font("Arial", textsize, FontStyle.Bold);
			dc.DrawString(text, arialFont, brush, x + 6 * ResK, y - 14 * ResK);
			arialFont.Dispose();
			brush.Dispose();
		}

		/// <summary>
		/// Ring of 16 pixels with tick marks and a needle through the center; course goes to
		/// Math.Sin and Math.Cos, which take radians.
		/// </summary>
		private void DrawCompass(Graphics dc, int x, int y, float course, Color color)
		{
			Pen pen = new Pen(color);
			dc.DrawEllipse(pen, x - 8, y - 8, 16, 16);
			dc.DrawEllipse(pen, x - 1, y - 1, 2, 2);
			dc.DrawLine(pen, x, y + 8, x, y + 7);
			dc.DrawLine(pen, x, y - 8, x, y - 7);
			dc.DrawLine(pen, x - 8, y, x - 7, y);
			dc.DrawLine(pen, x + 8, y, x + 7, y);
			dc.DrawLine(pen, (int)(7 * Math.Sin(course) + x), (int)(7 * Math.Cos(course) + y), (int)(-7 * Math.Sin(course) + x), (int)(-7 * Math.Cos(course) + y));
			pen.Dispose();
		}

		/// <summary>
		/// Copies the latest fix from GPSLib into gpsData when GPSLib reports it valid, and appends
		/// it to the track while recording; otherwise it only marks gpsData invalid, so the last
		/// position stays.
		/// </summary>
		private void DecodeData()
		{
			if (GPSLib.GPSData.Status)
			{
				gpsData.Latitude = GPSLib.GPSData.Latitude;
				gpsData.Longitude = GPSLib.GPSData.Longitude;
				gpsData.Altitude = GPSLib.GPSData.Altitude;
				gpsData.LatitudeString = GPSLib.GPSData.LatitudeString;
				gpsData.LongitudeString = GPSLib.GPSData.LongitudeString;
				
				gpsData.Speed = GPSLib.GPSData.Speed;
				// Speeds under 1 count as standing still; the statistics and the 0-to-speed
				// timings treat only speeds above 0 as motion.
				if (gpsData.Speed < 1) gpsData.Speed = 0;

				gpsData.Course = GPSLib.GPSData.Course;
				// Both times come from the device clock at the moment of decoding, not from the
				// receiver.
				gpsData.TimeLocal = DateTime.Now;
				gpsData.TimeGPS = gpsData.TimeLocal;
				gpsData.Status = true;

				if (menuItemMapTrackEnabled.Checked)
				{
					WriteTrack();
				}
			}
			else gpsData.Status = false;
		}

		/// <summary>
		/// The three tap modes are exclusive, and each choice is saved to the registry at once.
		/// </summary>
		private void menuItemMapCalibrateGPS_Click(object sender, System.EventArgs e)
		{
			menuItemMapCalibrateGPS.Checked = true;
			menuItemMapCalibrateTrack.Checked = false;
			menuItemMapNavigate.Checked = false;
			SaveProgData();
		}

		/// <summary>
		/// Track calibration mode; FormMain_MouseUp runs its two-tap flow.
		/// </summary>
		private void menuItemMapCalibrateTrack_Click(object sender, System.EventArgs e)
		{
			menuItemMapCalibrateGPS.Checked = false;
			menuItemMapCalibrateTrack.Checked = true;
			menuItemMapNavigate.Checked = false;
			SaveProgData();
		}

		private void menuItemMapNavigate_Click(object sender, System.EventArgs e)
		{
			menuItemMapCalibrateGPS.Checked = false;
			menuItemMapCalibrateTrack.Checked = false;
			menuItemMapNavigate.Checked = true;
			SaveProgData();
		}

		/// <summary>
		/// Runs once a second (interval 1000 ms) on the UI thread and is the program's main loop;
		/// it times itself for the sampling feedback in MyPaint.
		/// </summary>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			int tick = Environment.TickCount;

			PInvoke.IdleTimerReset();
			// A fix is decoded only when the port is open and GPSLib has seen valid NMEA;
			// otherwise the fix is marked invalid so it is neither drawn as current nor sent.
			if (m_GPSEnabled && gl.PortOpened && gl.ValidNmea)
			{
				DecodeData();
				Navigate();
			}
			else
			{
				gpsData.Status = false;
			}

			// Online polling runs only while logged in.
			if (m_CustomerCode > 0)
			{
				InetPosUpdate();
			}

			MyPaint();
			// The time includes the repaint, so a slow frame makes MyPaint sample the tracks more
			// thinly.
			ProcessingTime = Environment.TickCount - tick;
		}

		/// <summary>
		/// Runs one countdown per request kind; each tick lowers a counter, and at 0 the request
		/// starts and the counter reloads with the interval minus one, so an interval of 30 fires
		/// once every 30 ticks. An interval of 0 skips that kind entirely.
		/// </summary>
		private void InetPosUpdate()
		{
			// Position uploads need GPS on, a valid fix and a visibility choice other than 4;
			// while any of these is missing the countdown stays where it is.
			if (m_GPSSendInterval != 0)
			if (m_GPSEnabled)
			if (gpsData.Status)
			if (m_ShowMyPosTo != 4)
			{
				if (m_GPSSendTimer <= 0)
				{
					if (!BeginSendData())
					{
						MessageBox.Show("Cannot initiate GPS data sending.");
					}
					m_GPSSendTimer = m_GPSSendInterval - 1;
				}
				else
				{
					m_GPSSendTimer--;
				}
			}

			if (m_GPSReceiveInterval != 0)
			{
				if (m_GPSReceiveTimer <= 0)
				{
					// The counter reloads even with no room set, so the next try is a full
					// interval later.
					if (m_CurrentRoomCode > 0)
					{
						if (!BeginReceiveData())
						{
							MessageBox.Show("Cannot initiate GPS data receiving.");
						}
					}
					m_GPSReceiveTimer = m_GPSReceiveInterval - 1;
				}
				else
				{
					m_GPSReceiveTimer--;
				}
			}

			// Messages are polled only in a joined room, and the room list only while the chat
			// panel is shown.
			if (m_JoinedRoomCode > 0)
			{
				if (m_MessagesReceiveInterval != 0)
				{
					if (m_MessagesReceiveTimer <= 0)
					{
						if (!BeginGetMessages())
						{
							MessageBox.Show("Cannot begin get new messages.");
						}
						m_MessagesReceiveTimer = m_MessagesReceiveInterval - 1;
					}
					else
					{
						m_MessagesReceiveTimer--;
					}
				}
			}

			if (menuItemPeopleChat.Checked)
			{
				if (m_RoomListInterval != 0)
				{
					if (m_RoomListTimer <= 0)
					{
						if (!BeginGetRoomList())
						{
							MessageBox.Show("Cannot begin get room list.");
						}
						m_RoomListTimer = m_RoomListInterval - 1;
					}
					else
					{
						m_RoomListTimer--;
					}
				}
			}
		}

		/// <summary>
		/// Blocking form of the position upload through Inet.Get; "ERROR" stands for a failed
		/// request, and any other text goes to EndSendData.
		/// </summary>
		private bool InetSendData()
		{
			string s = Inet.Get(
				"i.aspx?" +
				"a=p" +
				"&c=" + m_CustomerCode + 
				"&x=" + gpsData.Latitude.ToString(CultureInfo.InvariantCulture) +
				"&y=" + gpsData.Longitude.ToString(CultureInfo.InvariantCulture) +
				"&z=" + gpsData.Altitude.ToString(CultureInfo.InvariantCulture)
				);
			if (s != "ERROR")
			{
				EndSendData(s);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Starts the upload without waiting; it also returns true while an earlier one is still
		/// running, in which case nothing new is sent. The query carries the customer code, then
		/// latitude as x, longitude as y and altitude as z, in the invariant culture.
		/// </summary>
		private bool BeginSendData()
		{
			if (!m_bSendingData)
			{
				m_bSendingData = true;
				string get =
					"i.aspx?" +
					"a=p" +
					"&c=" + m_CustomerCode + 
					"&x=" + gpsData.Latitude.ToString(CultureInfo.InvariantCulture) +
					"&y=" + gpsData.Longitude.ToString(CultureInfo.InvariantCulture) +
					"&z=" + gpsData.Altitude.ToString(CultureInfo.InvariantCulture);

				try
				{
					WebRequest request = WebRequest.Create(Inet.m_ServerAddress + get);
					RequestState rs = new RequestState();
					rs.request = request;
					// RequestState carries the request, buffer and text through both callbacks.
					request.BeginGetResponse(new AsyncCallback(SendDataRespCallback), rs);
				}
				catch
				{
					m_bSendingData = false;
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Runs on a worker thread when the response headers arrive and starts reading the body
		/// into the 1024-byte buffer; a failure clears the busy flag so the next countdown can try
		/// again.
		/// </summary>
		private void SendDataRespCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				RequestState rs = (RequestState)(asynchronousResult.AsyncState);
				WebRequest request = rs.request;
				rs.response = request.EndGetResponse(asynchronousResult);
				Stream responseStream = rs.response.GetResponseStream();
				rs.responseStream = responseStream;
				responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(SendDataReadCallBack), rs);
			}
			catch
			{
				MessageBox.Show("Inet response error while sending data");
				m_bSendingData = false;
			}
		}
		/// <summary>
		/// Reads the body chunk by chunk, calling itself through BeginRead until a read returns 0;
		/// the text is then checked against the query prefix and handed on, and the busy flag is
		/// cleared.
		/// </summary>
		private void SendDataReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				RequestState rs = (RequestState)asyncResult.AsyncState;
				Stream responseStream = rs.responseStream;
				int read = responseStream.EndRead(asyncResult);
				if (read > 0)
				{
					// Each chunk is decoded as ASCII and appended.
					rs.requestData.Append(Encoding.ASCII.GetString(rs.bufferRead, 0, read));
					responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(SendDataReadCallBack), rs);
				}
				else
				{
					if (rs.requestData.Length > 0)
					{
						string strContent = rs.requestData.ToString();
						if (rs.request.RequestUri.Query.StartsWith("?a=p&c="))
						{
							// EndSendData is called here on the worker thread; it only shows a
							// message box on a "0" answer.
							EndSendData(strContent);
						}
						else
						{
							MessageBox.Show("Unknown request string while sending data");
						}
					}
					responseStream.Close();
					m_bSendingData = false;
				}
			}
			catch
			{
				MessageBox.Show("Inet reading error while sending data");
				m_bSendingData = false;
			}
		}
		/// <summary>
		/// "0" is the service's refusal; any other answer is taken as accepted.
		/// </summary>
		private void EndSendData(string resp)
		{
			if (resp == "0")
			{
				MessageBox.Show("Cannot send GPS data.");
			}
		}

		/// <summary>
		/// Blocking form of the user download for m_CurrentRoomCode.
		/// </summary>
		private bool InetReceiveData()
		{
			string s = Inet.Get(
				"i.aspx?" +
				"a=g" +
				"&r=" + m_CurrentRoomCode 
				);
			if (s != "ERROR")
			{
				EndReceiveData(s);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Starts the user download for m_CurrentRoomCode, with the same flag and callback pattern
		/// as BeginSendData.
		/// </summary>
		private bool BeginReceiveData()
		{
			if (!m_bReceivingData)
			{
				m_bReceivingData = true;
				string get =
					"i.aspx?" +
					"a=g&r=" + m_CurrentRoomCode;
				try
				{
					WebRequest request = WebRequest.Create(Inet.m_ServerAddress + get);
					RequestState rs = new RequestState();
					rs.request = request;
					request.BeginGetResponse(new AsyncCallback(ReceiveDataRespCallback), rs);
				}
				catch
				{
					m_bReceivingData = false;
					return false;
				}
			}
			return true;
		}
		private void ReceiveDataRespCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				RequestState rs = (RequestState)(asynchronousResult.AsyncState);
				WebRequest request = rs.request;
				rs.response = request.EndGetResponse(asynchronousResult);
				Stream responseStream = rs.response.GetResponseStream();
				rs.responseStream = responseStream;
				responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(ReceiveDataReadCallBack), rs);
			}
			catch
			{
				MessageBox.Show("Inet response error while receiving data");
				m_bReceivingData = false;
			}
		}
		private void ReceiveDataReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				RequestState rs = (RequestState)asyncResult.AsyncState;
				Stream responseStream = rs.responseStream;
				int read = responseStream.EndRead(asyncResult);
				if (read > 0)
				{
					rs.requestData.Append(Encoding.ASCII.GetString(rs.bufferRead, 0, read));
					responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(ReceiveDataReadCallBack), rs);
				}
				else
				{
					if (rs.requestData.Length > 0)
					{
						string strContent = rs.requestData.ToString();
						if (rs.request.RequestUri.Query.StartsWith("?a=g&r="))
						{
							// EndReceiveData changes combo box items, so it runs on the window's
							// thread.
							this.BeginInvoke(new EndHandler(EndReceiveData), new object[] { strContent });
						}
						else
						{
							MessageBox.Show("Unknown request string while receiving data");
						}
					}
					responseStream.Close();
					m_bReceivingData = false;
				}
			}
			catch
			{
				MessageBox.Show("Inet reading error while receiving data");
				m_bReceivingData = false;
			}
		}
		/// <summary>
		/// Replaces the user list from the answer: "0" means no users, "ERROR" a failure, and
		/// anything else is records of five lines each, code, login, latitude, longitude and
		/// altitude. Distances from this device are computed only for other users with a position
		/// while this device has a fix.
		/// </summary>
		private void EndReceiveData(string resp)
		{
			if (resp == "0")
			{
				lock(users)
				{
					users.Clear();
				}
				if (m_bNeedUpdateRoomUsersList)
				{
					cbRoomUsers.Items.Clear();
					cbRoomUsers.Items.Add("  - Room Users -");
					cbRoomUsers.SelectedIndex = 0;
					m_bNeedUpdateRoomUsersList = false;
				}
			}
			else if (resp == "ERROR")
			{
				MessageBox.Show("Cannot update users.");
			}
			else
			{
				StringReader sr = new StringReader(resp);
				User u = new User();
				GPSData gpsdata1 = new GPSData();
				GPSData gpsdata2 = new GPSData();
				
				// Own position copied once, so every distance uses the same point.
				gpsdata1.Latitude = gpsData.Latitude;
				gpsdata1.Longitude = gpsData.Longitude;
				gpsdata1.Altitude = gpsData.Altitude;

				lock(users)
				{
					users.Clear();
					String line;
					while ( (line=sr.ReadLine()) != null)
					{
						try
						{
							// A line that is not a number throws, shows a message, and reading
							// goes on from the next line.
							u.Code = Convert.ToInt32(line, CultureInfo.InvariantCulture);
							u.Login = sr.ReadLine();

							line = sr.ReadLine();
							// Empty coordinate lines become 0, which MyPaint treats as no
							// position.
							if (line != "")
							{
								u.Latitude = Convert.ToSingle(line, CultureInfo.InvariantCulture);
							}
							else
							{
								u.Latitude = 0f;
							}

							line = sr.ReadLine();
							if (line != "")
							{
								u.Longitude = Convert.ToSingle(line, CultureInfo.InvariantCulture);
							}
							else
							{
								u.Longitude = 0f;
							}

							line = sr.ReadLine();
							if (line != "")
							{
								u.Altitude = Convert.ToSingle(line, CultureInfo.InvariantCulture);
							}
							else
							{
								u.Altitude = 0f;
							}

							// -1 marks no distance; the drawing and the users list then show the
							// login only.
							u.Distance = -1f;
							// Records with a code of 0 or less, or cut off before the login, are
							// dropped.
							if (u.Code > 0 && u.Login != null)
							{
								// Example: the record 12, user1, 50.01, 10.02, 0 gets a distance
								// only if 12 is not this user's code.
								if (u.Code != m_CustomerCode && m_CustomerCode > 0 && gpsData.Status && u.Latitude != 0 && u.Longitude != 0)
								{
									gpsdata2.Latitude = u.Latitude;
									gpsdata2.Longitude = u.Longitude;
									gpsdata2.Altitude = u.Altitude;

									u.Distance = (float) GPSLib.GPSDistance(gpsdata1.Longitude, gpsdata1.Latitude, gpsdata2.Longitude, gpsdata2.Latitude);
								}

								users.Add(u);
							}
						}
						catch
						{
							MessageBox.Show("Cannot decode received users string");
						}
					}
					// The combo box list is rebuilt only after a room change, with a header item
					// at index 0.
					if (m_bNeedUpdateRoomUsersList)
					{
						cbRoomUsers.Items.Clear();
						cbRoomUsers.Items.Add("  - Room Users -");
						foreach (User user in users)
						{
							if (user.Distance != -1)
							{
								cbRoomUsers.Items.Add(user.Login + " (" + GPSLib.DistanceToString(user.Distance, m_MeteringSystem) + ")");
							}
							else
							{
								cbRoomUsers.Items.Add(user.Login);
							}
						}
						cbRoomUsers.SelectedIndex = 0;
						m_bNeedUpdateRoomUsersList = false;
					}
				}
			}
		}

		/// <summary>
		/// Appends raw text to one log file per run under _logs, named with the local time of the
		/// first write; the file is opened and closed on each write.
		/// </summary>
		private void WriteGPSRawData(string data)
		{
			if (GPSRawDataFile == null)
			{
				GPSRawDataFile = m_AppPath + "_logs\\gps_" + DateTime.Now.ToString("yyyy_MM_dd__HH_mm_ss") + ".txt";
			}
			StreamWriter sw = new StreamWriter(GPSRawDataFile, true);
			sw.Write(data);
			sw.Close();
		}

		/// <summary>
		/// Turns map pixel X, Y of the current map into longitude (mappos.X) and latitude
		/// (mappos.Y) with a linear fit through two calibration points; it needs at least two
		/// points, otherwise mappos is left as it was.
		/// </summary>
		private void MapToGPS(ref PointF mappos, int X, int Y)
		{
			int i;
			int pt1 = 0;
			int pt2 = int.MaxValue;

			if (m_CurrMap != 0 && map[m_CurrMap - 1].cpoints.Length >= 2)
			{
				float dist, mindist;
				dist = mindist = float.MaxValue;
				
				// pt1 is the calibration point nearest the pixel, by squared pixel distance.
				for (i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
				{
					dist = (float)(map[m_CurrMap - 1].cpoints[i].X - X) * 
						(float)(map[m_CurrMap - 1].cpoints[i].X - X) + 
						(float)(map[m_CurrMap - 1].cpoints[i].Y - Y) * 
						(float)(map[m_CurrMap - 1].cpoints[i].Y - Y);

					if (dist < mindist)
					{
						mindist = dist;
						pt1 = i;
					}
				}
				dist = mindist = float.MaxValue;

				for (i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
				{
					dist = (float)(map[m_CurrMap - 1].cpoints[i].X - X) * 
						(float)(map[m_CurrMap - 1].cpoints[i].X - X) + 
						(float)(map[m_CurrMap - 1].cpoints[i].Y - Y) * 
						(float)(map[m_CurrMap - 1].cpoints[i].Y - Y);

					// pt2 is the nearest other point that differs from pt1 by more than 50 pixels
					// on both axes, so neither scale divides a short pixel span by a tiny degree
					// span.
					if (dist < mindist && i != pt1 && Math.Abs(map[m_CurrMap - 1].cpoints[pt1].X - map[m_CurrMap - 1].cpoints[i].X) > 50 &&
						Math.Abs(map[m_CurrMap - 1].cpoints[pt1].Y - map[m_CurrMap - 1].cpoints[i].Y) > 50)
					{
						mindist = dist;
						pt2 = i;
					}
				}
				// When no point is that far apart on both axes, pt2 is simply the nearest other
				// point.
				if (pt2 == int.MaxValue)
				{
					dist = mindist = float.MaxValue;
					for (i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
					{
						dist = (float)(map[m_CurrMap - 1].cpoints[i].X - X) * 
							(float)(map[m_CurrMap - 1].cpoints[i].X - X) + 
							(float)(map[m_CurrMap - 1].cpoints[i].Y - Y) * 
							(float)(map[m_CurrMap - 1].cpoints[i].Y - Y);

						if (dist < mindist && i != pt1)
						{
							mindist = dist;
							pt2 = i;
						}
					}
				}

				// Scales in pixels per degree: pt1 at 600, 600 with longitude 10.00 and latitude
				// 50.00 and pt2 at 400, 400 with 9.99 and 50.01 give X = -200 / -0.01 = 20000 and
				// Y = -200 / 0.01 = -20000.
				m_MapK.X = (map[m_CurrMap - 1].cpoints[pt2].X - map[m_CurrMap - 1].cpoints[pt1].X) / 
					(map[m_CurrMap - 1].cpoints[pt2].Longitude - map[m_CurrMap - 1].cpoints[pt1].Longitude);
				m_MapK.Y = (map[m_CurrMap - 1].cpoints[pt2].Y - map[m_CurrMap - 1].cpoints[pt1].Y) /
					(map[m_CurrMap - 1].cpoints[pt2].Latitude - map[m_CurrMap - 1].cpoints[pt1].Latitude);
				
				// Continuing the example, pixel 700, 500 gives longitude 100 / 20000 + 10 = 10.005
				// and latitude -100 / -20000 + 50 = 50.005.
				mappos.X = (X - map[m_CurrMap - 1].cpoints[pt1].X) / m_MapK.X + map[m_CurrMap - 1].cpoints[pt1].Longitude;
				mappos.Y = (Y - map[m_CurrMap - 1].cpoints[pt1].Y) / m_MapK.Y + map[m_CurrMap - 1].cpoints[pt1].Latitude;
			}
		}

		/// <summary>
		/// Inverse of MapToGPS: longitude and latitude to map pixels of the current map through the
		/// same two-point fit, with pt1 nearest in degrees and pt2 chosen by the same 50-pixel
		/// rule; Convert.ToInt32 rounds the result, halves to even. Without two calibration points
		/// mappos keeps its old value.
		/// </summary>
		private void GPSToMap(ref Point mappos, float longitude, float latitude)
		{
			int i;
			int pt1 = 0;
			int pt2 = int.MaxValue;

			if (m_CurrMap != 0 && map[m_CurrMap - 1].NumCPoints >= 2)
			{
				float dist, mindist;
				dist = mindist = float.MaxValue;
				
				// Nearness here is squared degree distance, which weighs a degree of longitude and
				// of latitude alike.
				for (i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
				{
					dist = (map[m_CurrMap - 1].cpoints[i].Longitude - longitude) * 
						(map[m_CurrMap - 1].cpoints[i].Longitude - longitude) + 
						(map[m_CurrMap - 1].cpoints[i].Latitude - latitude) *
						(map[m_CurrMap - 1].cpoints[i].Latitude - latitude);

					if (dist < mindist)
					{
						mindist = dist;
						pt1 = i;
					}
				}
				dist = mindist = float.MaxValue;
				for (i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
				{
					dist = (map[m_CurrMap - 1].cpoints[i].Longitude - longitude) * 
						(map[m_CurrMap - 1].cpoints[i].Longitude - longitude) + 
						(map[m_CurrMap - 1].cpoints[i].Latitude - latitude) * 
						(map[m_CurrMap - 1].cpoints[i].Latitude - latitude);

					if (dist < mindist && i != pt1 && Math.Abs(map[m_CurrMap - 1].cpoints[pt1].X - map[m_CurrMap - 1].cpoints[i].X) > 50 &&
						Math.Abs(map[m_CurrMap - 1].cpoints[pt1].Y - map[m_CurrMap - 1].cpoints[i].Y) > 50)
					{
						mindist = dist;
						pt2 = i;
					}
				}
				if (pt2 == int.MaxValue)
				{
					dist = mindist = float.MaxValue;
					for (i = 0; i < map[m_CurrMap - 1].cpoints.Length; i++)
					{
						dist = (map[m_CurrMap - 1].cpoints[i].Longitude - longitude) * 
							(map[m_CurrMap - 1].cpoints[i].Longitude - longitude) + 
							(map[m_CurrMap - 1].cpoints[i].Latitude - latitude) * 
							(map[m_CurrMap - 1].cpoints[i].Latitude - latitude);

						if (dist < mindist && i != pt1)
						{
							mindist = dist;
							pt2 = i;
						}
					}
					dist = mindist;
				}

				m_MapK.X = (map[m_CurrMap - 1].cpoints[pt2].X - map[m_CurrMap - 1].cpoints[pt1].X) / 
					(map[m_CurrMap - 1].cpoints[pt2].Longitude - map[m_CurrMap - 1].cpoints[pt1].Longitude);
				m_MapK.Y = (map[m_CurrMap - 1].cpoints[pt2].Y - map[m_CurrMap - 1].cpoints[pt1].Y) / 
					(map[m_CurrMap - 1].cpoints[pt2].Latitude - map[m_CurrMap - 1].cpoints[pt1].Latitude);
				
				// With the scales of the MapToGPS example, longitude 10.005 and latitude 50.005
				// give 0.005 * 20000 + 600 = 700 and 0.005 * -20000 + 600 = 500.
				mappos.X = Convert.ToInt32((longitude - map[m_CurrMap - 1].cpoints[pt1].Longitude) * m_MapK.X + map[m_CurrMap - 1].cpoints[pt1].X, CultureInfo.InvariantCulture);
				mappos.Y = Convert.ToInt32((latitude - map[m_CurrMap - 1].cpoints[pt1].Latitude) * m_MapK.Y + map[m_CurrMap - 1].cpoints[pt1].Y, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Moves the position cross to the current fix and, while GPS centering is on, scrolls so
		/// the fix is in the middle of the view.
		/// </summary>
		private void Navigate()
		{
			if (gpsData.Status)
			{
				if (m_CurrMap != 0)
				{
					GPSToMap(ref currpos, gpsData.Longitude, gpsData.Latitude);
					if (menuItemMapCenter.Checked)
					{
						// kept within the scroll bars, whose handlers grow the map at its edges
						hScrollBar.Value = InRange(hScrollBar, currpos.X / zoomk - m_cxClientSize / 2);
						// rectWindow is set from the clamped values as well, since setting a
						// scroll bar to its current value raises no ValueChanged.
						rectWindow.X = hScrollBar.Value;
						vScrollBar.Value = InRange(vScrollBar, currpos.Y / zoomk - m_cyClientSize / 2);
						rectWindow.Y = vScrollBar.Value;
					}
				}
			}
		}

		/// <summary>
		/// Appends the current fix to the open track file and to ctrack, extends the current-track
		/// pixels when the point moved, and updates the maximum speed and, while it is shown, the
		/// average. Each record is the time's ticks followed by longitude, latitude, altitude,
		/// speed and course, which menuItemMapTrackLoad_Click reads back as 28-byte records.
		/// </summary>
		private void WriteTrack()
		{
			Track t;
			Point p1 = new Point(0, 0);
			Point p2 = new Point(0, 0);

			t.Time = gpsData.TimeGPS;
			t.Longitude = gpsData.Longitude;
			t.Latitude = gpsData.Latitude;
			t.Altitude = gpsData.Altitude;
			t.Speed = gpsData.Speed;
			t.Course = gpsData.Course;

			// Opened and closed for every point, so the file holds each fix as soon as it is
			// written.
			FileStream fs = new FileStream(CTrackFileName, FileMode.Append, FileAccess.Write);
			BinaryWriter bw = new BinaryWriter(fs);
			bw.Write(t.Time.Ticks);
			bw.Write(t.Longitude);
			bw.Write(t.Latitude);
			bw.Write(t.Altitude);
			bw.Write(t.Speed);
			bw.Write(t.Course);
			bw.Close();
			fs.Close();

			ctrack.Add(t);

			// null after SetMap until MyPaint makes the points again from ctrack
			if (trackMapPointsCurrent != null && trackMapPointsCurrent.Count > 0)
			{
				// Compared with the last stored pixel, so standing still adds no duplicate points.
				p1 = (Point)trackMapPointsCurrent[trackMapPointsCurrent.Count - 1];
			}
			GPSToMap(ref p2, t.Longitude, t.Latitude);
			if (trackMapPointsCurrent != null && p1 != p2)
			{
				trackMapPointsCurrent.Add(p2);
			}

			if (MaxSpeed < t.Speed)
			{
				MaxSpeed = t.Speed;
			}

			// The average is recomputed over the whole track only while the speed label shows it;
			// 123.123 marks that nothing was added yet, e.g. speeds 10, 20 and 30 give 60 / 3 =
			// 20.
			if (SpeedInfo > 1)
			{
				AvgSpeed = 123.123f;
				for (int i = 0; i < ctrack.Count; i++)
				{
					t = (Track) ctrack[i];
					
					if (AvgSpeed == 123.123f)
					{
						AvgSpeed = t.Speed;
					}
					else
					{
						AvgSpeed = AvgSpeed + t.Speed;
					}
				}
				AvgSpeed = AvgSpeed / ctrack.Count;
			}
		}

		/// <summary>
		/// Lists every map entry by name; the selected row plus one is the 1-based map number, and
		/// with no selection SetMap falls back to map 1.
		/// </summary>
		private void menuItemMapLoad_Click(object sender, System.EventArgs e)
		{
			FormMapLoad fMapLoad = new FormMapLoad();
			for (int i=0; i<map.Length; i++)
			{
				fMapLoad.listBoxMaps.Items.Add(map[i].MapName);
			}
			if (fMapLoad.ShowDialog() == DialogResult.OK)
			{
				SetMap(fMapLoad.listBoxMaps.SelectedIndex + 1);
			}
			fMapLoad.Dispose();
		}

		/// <summary>
		/// Appends a map entry for MapCode at one zoom level, makes it current, and downloads the
		/// tile around lat, lon. On success the map is a 3 by 3 grid of 400-pixel tiles with that
		/// tile in the middle, the view centered at 600, 600, and two calibration points taken from
		/// the tile's name. On failure it returns false and the new entry stays current with an
		/// empty 0 by 0 grid.
		/// </summary>
		private bool AddMap(string MapName, int MapCode, float lat, float lon, int zoom)
		{
			int i;
			int j;
			string s;

			if (map == null)
			{
				map = new Map[1];
			}
			else
			{
				// Map is a value type, so copying elements into the longer array copies the maps
				// themselves.
				Map[] map1 = new Map[map.Length + 1];
				for (i = 0; i < map.Length; i++)
				{
					map1[i] = map[i];
				}
				map = map1;
			}

			try
			{
				map[map.Length - 1].MapCode = MapCode;
				map[map.Length - 1].MapName = MapName;
				map[map.Length - 1].MapPartsX = 0;
				map[map.Length - 1].MapPartsY = 0;
				map[map.Length - 1].MapPartResX = 400;
				map[map.Length - 1].MapPartResY = 400;
				map[map.Length - 1].MapLastPosX = 200;
				map[map.Length - 1].MapLastPosY = 200;
				map[map.Length - 1].MapLastZoomLevel = zoom;
				map[map.Length - 1].MapMaxZoomLevel = zoom;
				map[map.Length - 1].NumCPoints = 0;
				map[map.Length - 1].cpoints = new CPoint[map[map.Length - 1].NumCPoints];

				// Creates _maps\<code>\<zoom> for this entry's tiles.
				Directory.CreateDirectory(m_AppPath + "_maps\\" + map[map.Length - 1].MapCode);
				Directory.CreateDirectory(m_AppPath + "_maps\\" + map[map.Length - 1].MapCode + "\\" + map[map.Length - 1].MapLastZoomLevel);

				// create map parts
				map[map.Length - 1].partfilenames = new string[map[map.Length - 1].MapPartsX, map[map.Length - 1].MapPartsY];
				for (i = 0; i < map[map.Length - 1].MapPartsX; i++)
				{
					for (j = 0; j < map[map.Length - 1].MapPartsY; j++)
					{
						map[map.Length - 1].partfilenames[i, j] = "null";
					}
				}
				// Set before the download and before AddCPoint, which both act on map[m_CurrMap -
				// 1].
				m_CurrMap = map.Length;

				s = DownloadMap(lat, lon, zoom, 0, 0);
				if (s != "")
				{
					map[m_CurrMap - 1].MapPartsX = 3;
					map[m_CurrMap - 1].MapPartsY = 3;
					map[m_CurrMap - 1].MapPartResX = 400;
					map[m_CurrMap - 1].MapPartResY = 400;

					map[m_CurrMap - 1].MapLastPosX = map[m_CurrMap - 1].MapPartResX + (map[m_CurrMap - 1].MapPartResX / 2);
					map[m_CurrMap - 1].MapLastPosY = map[m_CurrMap - 1].MapPartResY + (map[m_CurrMap - 1].MapPartResY / 2);

					map[m_CurrMap - 1].partfilenames = new string[map[m_CurrMap - 1].MapPartsX, map[m_CurrMap - 1].MapPartsY];
					// Only the center cell has a name; the other eight are null, and loadThread
					// fetches them next to this tile when they come into view.
					map[m_CurrMap - 1].partfilenames[1, 1] = s;	// Set map center part

					// Fields after splitting on '_', going by where they are placed: 1 and 2 are
					// the center latitude and longitude, 3 and 4 the latitude and longitude of the
					// top-left corner.
					string[] ss = s.Split('_');

					float mlat = Convert.ToSingle(ss[1], CultureInfo.InvariantCulture);
					float mlon = Convert.ToSingle(ss[2], CultureInfo.InvariantCulture);
					float dlat = Convert.ToSingle(ss[3], CultureInfo.InvariantCulture);
					float dlon = Convert.ToSingle(ss[4], CultureInfo.InvariantCulture);

					// Center at 600, 600 and top-left corner of the middle tile at 400, 400; each
					// AddCPoint also saves maps.bin.
					AddCPoint(map[m_CurrMap - 1].MapLastPosX, 
						map[m_CurrMap - 1].MapLastPosY, mlon, mlat);
					AddCPoint(map[m_CurrMap - 1].MapPartResX, 
						map[m_CurrMap - 1].MapPartResY, dlon, dlat);

					return true;
				}
			}			
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Reads maps.bin, a text file of one value per line: the map count, then for each map its
		/// code, name, tile counts X and Y, tile sizes, stored center X and Y, last and maximum
		/// zoom, calibration point count, four lines per point (longitude, latitude, X, Y), and
		/// finally X times Y tile names column by column. Any error returns false, and the caller
		/// then creates a default map.
		/// </summary>
		private bool LoadMaps()
		{
			FileStream fs = null;
			try
			{
				fs = new FileStream(m_AppPath + "maps.bin", FileMode.Open);
				StreamReader sr = new StreamReader(fs);
				m_NumMaps = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
				map = new Map[m_NumMaps];
				for (int i = 0; i < map.Length; i++)
				{
					map[i].MapCode = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].MapName = sr.ReadLine();
					
					map[i].MapPartsX = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].MapPartsY = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].MapPartResX = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].MapPartResY = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].MapLastPosX = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].MapLastPosY = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].MapLastZoomLevel = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].MapMaxZoomLevel = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].NumCPoints = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					map[i].cpoints = new CPoint[map[i].NumCPoints];
					for (int j = 0; j < map[i].NumCPoints; j++)
					{
						// Commas become dots so values written with a comma decimal separator
						// still parse in the invariant culture.
						map[i].cpoints[j].Longitude = Convert.ToSingle(sr.ReadLine().Replace(",", "."), CultureInfo.InvariantCulture);
						map[i].cpoints[j].Latitude = Convert.ToSingle(sr.ReadLine().Replace(",", "."), CultureInfo.InvariantCulture);
						map[i].cpoints[j].X = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
						map[i].cpoints[j].Y = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
					}

					map[i].partfilenames = new string[map[i].MapPartsX, map[i].MapPartsY];
					for (int j = 0; j < map[i].MapPartsX; j++)
					{
						for (int k = 0; k < map[i].MapPartsY; k++)
						{
							string s = sr.ReadLine();
							// An empty name is kept as "null", the same marker SaveMaps writes for
							// a missing tile.
							if (s != "")
							{
								map[i].partfilenames[j, k] = s;
							}
							else
							{
								map[i].partfilenames[j, k] = "null";
							}
						}
					}
				}
				sr.Close();
				fs.Close();
			}
			catch
			{
				if (fs != null)
				{
					fs.Close();
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Makes map CurrMap (1-based) current and rebuilds everything that depends on it: zoom,
		/// view, an empty tile grid, cached track pixels and scroll bars, then repaints; tiles load
		/// later through the loader that the repaint starts. The client size must already be
		/// computed.
		/// </summary>
		private void SetMap(int CurrMap)
		{
			m_CurrMap = CurrMap;
			try
			{
				zoomlevel = map[m_CurrMap - 1].MapLastZoomLevel;
			}
			catch
			{
				// An index outside the list falls back to map 1.
				m_CurrMap = 1;
				zoomlevel = map[m_CurrMap - 1].MapLastZoomLevel;
			}

			zoomk = 1;
			if (bmpImages != null)
			{
				// Frees every old bitmap before the grid is dropped.
				DisposeMaps(true);
				for (int i = bmpImages.GetLowerBound(0); i <= bmpImages.GetUpperBound(0); i++)
				{
					for (int j = bmpImages.GetLowerBound(1); j <= bmpImages.GetUpperBound(1); j++)
					{
						try
						{
							bmpImages[i, j] = null;
						}
						catch
						{
						}
					}
				}
				bmpImages = null;
			}
			// The view is centered on the stored center: with 600, 600 and a 240 by 268 client it
			// starts at 480, 466.
			rectWindow = new Rectangle(map[m_CurrMap - 1].MapLastPosX / zoomk - m_cxClientSize / 2, map[m_CurrMap - 1].MapLastPosY / zoomk - m_cyClientSize / 2, m_cxClientSize, m_cyClientSize);
			bmpImages = new BMPImage[map[m_CurrMap - 1].MapPartsX / zoomk, map[m_CurrMap - 1].MapPartsY / zoomk];
			// make BMPImages to store bitmaps
			for (int j = 0; j < map[m_CurrMap - 1].MapPartsX / zoomk; j++)
			{
				for (int k = 0; k < map[m_CurrMap - 1].MapPartsY / zoomk; k++)
				{
					bmpImages[j, k] = new BMPImage();
				}
			}

			// zero map constant
			m_MapK.X = 0f;

			// delete old mappoints from track if need
			if (trackMapPointsLoaded != null)
			{
				trackMapPointsLoaded.Clear();
				trackMapPointsLoaded = null;
			}

			// delete old mappoints if need
			if (trackMapPointsCurrent != null)
			{
				trackMapPointsCurrent.Clear();
				trackMapPointsCurrent = null;
			}

			// SetScrollBars reads rectWindow, so the view is set first.
			SetScrollBars();
			MyPaint();
		}

		/// <summary>
		/// Writes every map entry to maps.bin in the layout LoadMaps reads, replacing the whole
		/// file; null or empty tile names are written as "null". Returns false on any error.
		/// </summary>
		private bool SaveMaps()
		{
			try
			{
				FileStream fs = new FileStream(m_AppPath + "maps.bin", FileMode.Create);
				StreamWriter sw = new StreamWriter(fs);
				sw.WriteLine(map.Length);
				for (int i = 0; i < map.Length; i++)
				{
					sw.WriteLine(map[i].MapCode);
					sw.WriteLine(map[i].MapName);
					sw.WriteLine(map[i].MapPartsX);
					sw.WriteLine(map[i].MapPartsY);
					sw.WriteLine(map[i].MapPartResX);
					sw.WriteLine(map[i].MapPartResY);
					sw.WriteLine(map[i].MapLastPosX);
					sw.WriteLine(map[i].MapLastPosY);
					sw.WriteLine(map[i].MapLastZoomLevel);
					sw.WriteLine(map[i].MapMaxZoomLevel);
					// The point count comes from the array length, so it always matches the lines
					// written after it.
					sw.WriteLine(map[i].cpoints.Length);
					for (int j = 0; j < map[i].cpoints.Length; j++)
					{
						sw.WriteLine(map[i].cpoints[j].Longitude.ToString(CultureInfo.InvariantCulture));
						sw.WriteLine(map[i].cpoints[j].Latitude.ToString(CultureInfo.InvariantCulture));
						sw.WriteLine(map[i].cpoints[j].X);
						sw.WriteLine(map[i].cpoints[j].Y);
					}
					for (int j = 0; j <= map[i].partfilenames.GetUpperBound(0); j++)
					{
						for (int k = 0; k <= map[i].partfilenames.GetUpperBound(1); k++)
						{
							if (map[i].partfilenames[j, k] != null && map[i].partfilenames[j, k] != "")
							{
								sw.WriteLine(map[i].partfilenames[j, k]);
							}
							else
							{
								sw.WriteLine("null");
							}
						}
					}
				}
				sw.Close();
				fs.Close();
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sizes the scroll bars to the current map, skipped with no map or an empty grid. For 3
		/// columns of 400 pixels on a 240-wide client with an 8-pixel vertical bar: Maximum 1200,
		/// LargeChange 232, SmallChange 46.
		/// </summary>
		private void SetScrollBars()
		{
			if ((m_CurrMap != 0) && (map[m_CurrMap - 1].MapPartsX > 0) && (map[m_CurrMap - 1].MapPartsY > 0))
			{
				hScrollBar.Minimum = 0;
				hScrollBar.Maximum = map[m_CurrMap - 1].MapPartsX * map[m_CurrMap - 1].MapPartResX / zoomk;
				hScrollBar.LargeChange = m_cxClientSize;
				if (vScrollBar.Visible)
				{
					hScrollBar.LargeChange -= vScrollBar.Width;
				}
				hScrollBar.SmallChange = hScrollBar.LargeChange / 5;
				// Value is set after the range that must contain it.
				hScrollBar.Value = rectWindow.X;

				vScrollBar.Minimum = 0;
				vScrollBar.Maximum = map[m_CurrMap - 1].MapPartsY * map[m_CurrMap - 1].MapPartResY / zoomk;
				vScrollBar.LargeChange = m_cyClientSize;
				if (hScrollBar.Visible)
				{
					vScrollBar.LargeChange -= hScrollBar.Height;
				}
				vScrollBar.SmallChange = vScrollBar.LargeChange / 5;
				vScrollBar.Value = rectWindow.Y;
			}
		}

		/// <summary>
		/// Saves maps and settings and closes the serial port whenever the window closes.
		/// </summary>
		private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SaveMaps();
			SaveProgData();
			gl.Close();
		}

		private void menuItemViewCoordinates_Click(object sender, System.EventArgs e)
		{
			if (menuItemViewCoordinates.Checked)
			{
				menuItemViewCoordinates.Checked = false;
			}
			else
			{
				menuItemViewCoordinates.Checked = true;
			}
		}

		private void menuItemViewSpeed_Click(object sender, System.EventArgs e)
		{
			if (menuItemViewSpeed.Checked)
			{
				menuItemViewSpeed.Checked = false;
			}
			else
			{
				menuItemViewSpeed.Checked = true;
			}
		}

		private void menuItemViewDateTime_Click(object sender, System.EventArgs e)
		{
			if (menuItemViewDateTime.Checked)
			{
				menuItemViewDateTime.Checked = false;
			}
			else
			{
				menuItemViewDateTime.Checked = true;
			}
		}

		/// <summary>
		/// The bars are shown or hidden at once; their ranges stay set, and taps on a hidden bar
		/// are not treated as scrolling.
		/// </summary>
		private void menuItemViewScrollBars_Click(object sender, System.EventArgs e)
		{
			if (menuItemViewScrollBars.Checked)
			{
				menuItemViewScrollBars.Checked = false;
				hScrollBar.Visible = false;
				vScrollBar.Visible = false;
			}
			else
			{
				menuItemViewScrollBars.Checked = true;
				hScrollBar.Visible = true;
				vScrollBar.Visible = true;
			}
		}

		private void menuItemMapShowCalibratePoints_Click(object sender, System.EventArgs e)
		{
			if (menuItemMapShowCalibratePoints.Checked)
			{
				menuItemMapShowCalibratePoints.Checked = false;
			}
			else
			{
				menuItemMapShowCalibratePoints.Checked = true;
			}
		}

		// The arrows go to FormMain_KeyDown, not to moving the focus between the scroll bars.
		protected override bool IsInputKey(Keys keyData)
		{
			if (keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up || keyData == Keys.Down)
			{
				return true;
			}
			return base.IsInputKey(keyData);
		}

		// A scroll bar value kept within its range, as setting Value needs.
		private static int InRange(ScrollBar bar, int value)
		{
			return Math.Min(bar.Maximum, Math.Max(bar.Minimum, value));
		}

		/// <summary>
		/// With a map and the device buttons enabled, arrows scroll half a page and turn centering
		/// off, and Return turns centering back on.
		/// </summary>
		private void FormMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (m_CurrMap != 0 && m_PDAButtonsEnabled)
			{
				switch (e.KeyData)
				{
					case System.Windows.Forms.Keys.Left:
						hScrollBar.Value = InRange(hScrollBar, hScrollBar.Value - hScrollBar.LargeChange / 2);
						menuItemMapCenter.Checked = false;
						break;
					case System.Windows.Forms.Keys.Right:
						hScrollBar.Value = InRange(hScrollBar, hScrollBar.Value + hScrollBar.LargeChange / 2);
						menuItemMapCenter.Checked = false;
						break;
					case System.Windows.Forms.Keys.Up:
						vScrollBar.Value = InRange(vScrollBar, vScrollBar.Value - vScrollBar.LargeChange / 2);
						menuItemMapCenter.Checked = false;
						break;
					case System.Windows.Forms.Keys.Down:
						vScrollBar.Value = InRange(vScrollBar, vScrollBar.Value + vScrollBar.LargeChange / 2);
						menuItemMapCenter.Checked = false;
						break;
					case System.Windows.Forms.Keys.Return:
						menuItemMapCenter.Checked = true;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Starts or stops path drawing; a new path gets an empty point list and a file in _trks
		/// named from the local time and the typed name, and showing the path is turned on.
		/// </summary>
		private void menuItemMapPathNew_Click(object sender, System.EventArgs e)
		{
			if (menuItemMapPathNew.Checked)
			{
				menuItemMapPathNew.Checked = false;
			}
			else
			{
				FormPath FmPath = new FormPath();
				if (FmPath.ShowDialog() == DialogResult.OK)
				{
					cpath = new ArrayList();
					CPathFileName = m_AppPath + "_trks\\" + DateTime.Now.ToString("yy_MM_dd__HH_mm_ss") + "_" + FileNamePart(FmPath.tbName.Text) + ".pth";
					menuItemMapPathNew.Checked = true;
					menuItemMapPathShow.Checked = true;
				}
				FmPath.Dispose();
			}
		}

		private void menuItemMapPathShow_Click(object sender, System.EventArgs e)
		{
			if (menuItemMapPathShow.Checked)
			{
				menuItemMapPathShow.Checked = false;
			}
			else
			{
				menuItemMapPathShow.Checked = true;
			}
		}

		private void menuItemMapPathUndoPoint_Click(object sender, System.EventArgs e)
		{
		}

		private void menuItemMapPathLoad_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Writes every setting as a value under the program's key in the current user's Software
		/// key, booleans and numbers as DWORD and the login as a string; LoadProgData reads them
		/// back by the same names. An error is shown and the rest of the save is skipped.
		/// </summary>
		private void SaveProgData()
		{
			try
			{
				RegistryKey hkcu = Registry.CurrentUser;
				// Opened writable; CreateSubKey opens the program's key if it exists and creates
				// it otherwise.
				RegistryKey software = hkcu.OpenSubKey("Software", true);
				RegistryKey zalrevo = software.CreateSubKey("Zalrevo");
				
				zalrevo.SetValue("ViewCoordinates", menuItemViewCoordinates.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("ViewSpeed", menuItemViewSpeed.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("ViewDateTime", menuItemViewDateTime.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("ViewScrollBars", menuItemViewScrollBars.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("MapShowCalibratePoints", menuItemMapShowCalibratePoints.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("MapViewUsers", menuItemMapViewUsers.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("MapCenter", menuItemMapCenter.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("MapCalibrateGPS", menuItemMapCalibrateGPS.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("MapCalibrateTrack", menuItemMapCalibrateTrack.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("MapNavigate", menuItemMapNavigate.Checked, RegistryValueKind.DWord);
				zalrevo.SetValue("MapCurr", m_CurrMap, RegistryValueKind.DWord);
				zalrevo.SetValue("SerialComPort", m_ComPort, RegistryValueKind.DWord);
				zalrevo.SetValue("SerialBaudRate", m_BaudRate, RegistryValueKind.DWord);
				zalrevo.SetValue("GPSSendInterval", m_GPSSendInterval, RegistryValueKind.DWord);
				zalrevo.SetValue("GPSReceiveInterval", m_GPSReceiveInterval, RegistryValueKind.DWord);
				zalrevo.SetValue("MeteringSystem", m_MeteringSystem, RegistryValueKind.DWord);
				zalrevo.SetValue("PDAButtonsEnabled", m_PDAButtonsEnabled, RegistryValueKind.DWord);
				zalrevo.SetValue("ShowMyPosTo", m_ShowMyPosTo, RegistryValueKind.DWord);
				zalrevo.SetValue("RememberMe", m_RememberMe, RegistryValueKind.DWord);
				zalrevo.SetValue("AutoLogin", m_AutoLogin, RegistryValueKind.DWord);
				zalrevo.SetValue("GPSEnabled", m_GPSEnabled, RegistryValueKind.DWord);
				zalrevo.SetValue("InetEnabled", m_InetEnabled, RegistryValueKind.DWord);
				zalrevo.SetValue("CustomerLogin", m_CustomerLogin, RegistryValueKind.String);
				// the password is kept encrypted for this user (DPAPI)
				zalrevo.SetValue("CustomerPassword", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(m_CustomerPassword), null, DataProtectionScope.CurrentUser)), RegistryValueKind.String);
			}
			catch(Exception ex) 
			{
				MessageBox.Show ("Cannot save program configuration data: " + ex.Message);
			}
		}

		/// <summary>
		/// Sets defaults on the menu items first, then reads each saved value; a missing value
		/// falls back to the default given to GetValue, mostly on, and a missing key makes
		/// OpenSubKey return null, so the first use throws and bFirstStart is set.
		/// </summary>
		private void LoadProgData() 
		{
			// default presets
			menuItemViewCoordinates.Checked = true;
			menuItemViewSpeed.Checked = true;
			menuItemViewDateTime.Checked = true;
			menuItemViewScrollBars.Checked = true;
			menuItemMapShowCalibratePoints.Checked = false;
			menuItemMapCenter.Checked = true;
			menuItemMapCalibrateGPS.Checked = false;
			menuItemMapCalibrateTrack.Checked = false;
			menuItemMapNavigate.Checked = true;
			try
			{
				RegistryKey hkcu = Registry.CurrentUser;
				RegistryKey software = hkcu.OpenSubKey("Software");
				RegistryKey zalrevo = software.OpenSubKey("Zalrevo");
				
				// Booleans are stored as DWORD 1 or 0; a missing value counts as checked, even for
				// items whose preset above is unchecked, such as the calibration points view.
				if ((int)zalrevo.GetValue("ViewCoordinates", 1) == 1)
				{
					menuItemViewCoordinates.Checked = true;
				}
				else
				{
					menuItemViewCoordinates.Checked = false;
				}

				if ((int)zalrevo.GetValue("ViewSpeed", 1) == 1)
				{
					menuItemViewSpeed.Checked = true;
				}
				else
				{
					menuItemViewSpeed.Checked = false;
				}

				if ((int)zalrevo.GetValue("ViewDateTime", 1) == 1)
				{
					menuItemViewDateTime.Checked = true;
				}
				else
				{
					menuItemViewDateTime.Checked = false;
				}

				if ((int)zalrevo.GetValue("ViewScrollBars", 1) == 1)
				{
					menuItemViewScrollBars.Checked = true;
				}
				else
				{
					menuItemViewScrollBars.Checked = false;
				}

				if ((int)zalrevo.GetValue("MapShowCalibratePoints", 1) == 1)
				{
					menuItemMapShowCalibratePoints.Checked = true;
				}
				else
				{
					menuItemMapShowCalibratePoints.Checked = false;
				}

				if ((int)zalrevo.GetValue("MapViewUsers", 1) == 1)
				{
					menuItemMapViewUsers.Checked = true;
				}
				else
				{
					menuItemMapViewUsers.Checked = false;
				}

				if ((int)zalrevo.GetValue("MapCenter", 1) == 1)
				{
					menuItemMapCenter.Checked = true;
				}
				else
				{
					menuItemMapCenter.Checked = false;
				}

				if ((int)zalrevo.GetValue("MapCalibrateGPS", 1) == 1)
				{
					menuItemMapCalibrateGPS.Checked = true;
				}
				else
				{
					menuItemMapCalibrateGPS.Checked = false;
				}

				if ((int)zalrevo.GetValue("MapCalibrateTrack", 1) == 1)
				{
					menuItemMapCalibrateTrack.Checked = true;
				}
				else
				{
					menuItemMapCalibrateTrack.Checked = false;
				}

				if ((int)zalrevo.GetValue("MapNavigate", 1) == 1)
				{
					menuItemMapNavigate.Checked = true;
				}
				else
				{
					menuItemMapNavigate.Checked = false;
				}

				// Saved map number; SetMap falls back to 1 when it no longer exists.
				m_CurrMap = (int)zalrevo.GetValue("MapCurr", 1);
				m_ComPort = Convert.ToInt16(zalrevo.GetValue("SerialComPort", 0), CultureInfo.InvariantCulture);
				m_BaudRate = (int)zalrevo.GetValue("SerialBaudRate", 0);
				m_GPSSendInterval = (int)zalrevo.GetValue("GPSSendInterval", 30);
				m_GPSReceiveInterval = (int)zalrevo.GetValue("GPSReceiveInterval", 30);
				m_MeteringSystem = (int)zalrevo.GetValue("MeteringSystem", 0);

				if ((int)zalrevo.GetValue("PDAButtonsEnabled", 1) == 1)
				{
					m_PDAButtonsEnabled = true;
				}
				else
				{
					m_PDAButtonsEnabled = false;
				}

				m_ShowMyPosTo = (int)zalrevo.GetValue("ShowMyPosTo", 0);

				if ((int)zalrevo.GetValue("RememberMe", 1) == 1)
				{
					m_RememberMe = true;
				}
				else
				{
					m_RememberMe = false;
				}

				if ((int)zalrevo.GetValue("AutoLogin", 1) == 1)
				{
					m_AutoLogin = true;
				}
				else
				{
					m_AutoLogin = false;
				}

				if ((int)zalrevo.GetValue("GPSEnabled", 1) == 1)
				{
					m_GPSEnabled = true;
				}
				else
				{
					m_GPSEnabled = false;
				}

				if ((int)zalrevo.GetValue("InetEnabled", 1) == 1)
				{
					m_InetEnabled = true;
				}
				else
				{
					m_InetEnabled = false;
				}

				m_CustomerLogin = (string)zalrevo.GetValue("CustomerLogin", "");
				m_CustomerPassword = (string)zalrevo.GetValue("CustomerPassword", "");
				try
				{
					m_CustomerPassword = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(m_CustomerPassword), null, DataProtectionScope.CurrentUser));
				}
				catch
				{
					// kept as it is: a password saved in plain text by an earlier version
				}
			}
			catch
			{
				bFirstStart = true;
			}
		}

		private void menuItemMapTrackShow_Click(object sender, System.EventArgs e)
		{
			if (menuItemMapTrackShow.Checked)
			{
				menuItemMapTrackShow.Checked = false;
			}
			else
			{
				menuItemMapTrackShow.Checked = true;
			}
		}

		/// <summary>
		/// Reads the chosen file from _logs as 28-byte records (8 bytes of time ticks, then five
		/// singles: longitude, latitude, altitude, speed, course), drops cached pixels, shows the
		/// track and finds its fastest point.
		/// </summary>
		private void menuItemMapTrackLoad_Click(object sender, System.EventArgs e)
		{
			FormTrackLoad fm = new FormTrackLoad();
			
			if (fm.ShowDialog() == DialogResult.OK)
			{
				FileStream fs = new FileStream(m_AppPath + "_logs\\" + (string)fm.lbTracks.SelectedItem, FileMode.Open, FileAccess.Read);
				// Integer division drops a trailing partial record.
				track = new Track[fs.Length / 28];
				BinaryReader br = new BinaryReader(fs);
				for (int i = 0; i < fs.Length / 28; i++)
				{
					track[i].Time = new DateTime(br.ReadInt64());
					track[i].Longitude = br.ReadSingle();
					track[i].Latitude = br.ReadSingle();
					track[i].Altitude = br.ReadSingle();
					track[i].Speed = br.ReadSingle();
					track[i].Course = br.ReadSingle();
				}
				br.Close();
				fs.Close();

				trackMapPointsLoaded = null;

				menuItemMapTrackShow.Checked = true;

				m_TrackMaxSpeed = 0f;
				m_TrackMaxSpeedIndex = 0;
				// Ties keep the first fastest point.
				for (int i = 0; i < track.Length; i++)
				{
					if (m_TrackMaxSpeed < track[i].Speed)
					{
						m_TrackMaxSpeed = track[i].Speed;
						m_TrackMaxSpeedIndex = i;
					}
				}
			}
			fm.Dispose();
		}

		private void menuItemFileAbout_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show(
				"Zalrevo.\r\n" +
				"Copyright © 2004-2006.\r\n" +
				"All Rights Reserved.\r\n" +
				"www.zalrevo.example", 
				"About Zalrevo", 
				MessageBoxButtons.OK,
				MessageBoxIcon.Asterisk,
				MessageBoxDefaultButton.Button1
				);
		}

		/// <summary>
		/// Starts or stops recording; a new recording gets empty lists, a .trk file in _logs named
		/// from the local time and the typed name, reset speeds, and track showing turned on.
		/// </summary>
		private void menuItemMapTrackEnabled_Click(object sender, System.EventArgs e)
		{
			if (menuItemMapTrackEnabled.Checked)
			{
				menuItemMapTrackEnabled.Checked = false;
			}
			else
			{
				FormTrackNew fm = new FormTrackNew();
				if (fm.ShowDialog() == DialogResult.OK)
				{
					ctrack = new ArrayList();
					trackMapPointsCurrent = new ArrayList();
					CTrackFileName = m_AppPath + "_logs\\" + DateTime.Now.ToString("yy_MM_dd__HH_mm_ss") + "_" + FileNamePart(fm.tbName.Text) + ".trk";
					MaxSpeed = AvgSpeed = 0f;
					menuItemMapTrackEnabled.Checked = true;
					menuItemMapTrackShow.Checked = true;
				}
				fm.Dispose();
			}
		}

		// a typed name as part of a file name, so that the file stays in its folder
		private static string FileNamePart(string name)
		{
			// For example "day 1/2" becomes "day 1_2"; backslash is replaced too, since every path
			// here is built with backslashes.
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, '_');
			}
			return name.Replace('\\', '_');
		}

		/// <summary>
		/// Computes statistics of the loaded track and shows them in a dialog. Every record counts
		/// as one second, of motion when its speed is above 0 and of stop otherwise, and the
		/// no-signal time is the elapsed time minus those seconds: 100 records over 120 seconds
		/// give 20 seconds, 16.7 percent.
		/// </summary>
		private void menuItemMapTrackStats_Click(object sender, System.EventArgs e)
		{
			if (track != null)
			{
				TimeSpan checkInterval = new TimeSpan(0, 0, 1);
				Stats stats = new Stats();
				int motionCount = 0;
				float noSignalPercent;
				int i;
				
				int Zero0100 = 0;
				int Zero080 = 0;
				int Zero060 = 0;
				int Zero030 = 0;

				// 0.00123 marks that no speed was added yet, and 10 h 10 min 10 s marks a
				// 0-to-speed time never reached.
				stats.MaximumSpeed = 0f;
				stats.AverageSpeed = 0.00123f;
				stats.AverageSpeedMotion = 0.00123f;
				stats.TimeIntervalMotion = new TimeSpan(0);
				stats.TimeIntervalStop = new TimeSpan(0);
				stats.Accel0100 = new TimeSpan(10, 10, 10);
				stats.Accel080 = new TimeSpan(10, 10, 10);
				stats.Accel060 = new TimeSpan(10, 10, 10);
				stats.Accel030 = new TimeSpan(10, 10, 10);
				stats.Distance = 0d;

				for (i = 0; i < track.Length; i++)
				{
					if (stats.MaximumSpeed < track[i].Speed) stats.MaximumSpeed = track[i].Speed;
					if (stats.AverageSpeed == 0.00123f)
					{
						stats.AverageSpeed = track[i].Speed;
					}
					else
					{
						stats.AverageSpeed = stats.AverageSpeed + track[i].Speed;
					}
					if (track[i].Speed > 0f)
					{
						if (stats.AverageSpeedMotion == 0.00123f)
						{
							stats.AverageSpeedMotion = track[i].Speed;
						}
						else
						{
							stats.AverageSpeedMotion = stats.AverageSpeedMotion + track[i].Speed;
						}
						stats.TimeIntervalMotion = stats.TimeIntervalMotion.Add(checkInterval);
						motionCount++;
					}
					else
					{
						stats.TimeIntervalStop = stats.TimeIntervalStop.Add(checkInterval);
					}
					#region calculate 0-100
					if (track.Length > i + 1)
					{
						// A start is a record at speed 0 followed by one between 0 and 20; the
						// time runs from that record to the first record above the threshold,
						// keeping the shortest run. Speeds 0, 15, 50, 105 one second apart give 3
						// seconds for 0-100.
						if (track[i].Speed == 0f && track[i + 1].Speed > 0f && track[i + 1].Speed < 20f)
						{
							Zero0100 = i;
						}
						else if (track[i].Speed < 100f && track[i + 1].Speed > 100f)
						{
							TimeSpan span = track[i + 1].Time - track[Zero0100].Time;
							if (stats.Accel0100 > span)
							{
								stats.Accel0100 = span;
							}
						}
					}
					#endregion
					#region calculate 0-80
					if (track.Length > i + 1)
					{
						if (track[i].Speed == 0f && track[i + 1].Speed > 0f && track[i + 1].Speed < 20f)
						{
							Zero080 = i;
						}
						else if (track[i].Speed < 80f && track[i + 1].Speed > 80f)
						{
							TimeSpan span = track[i + 1].Time - track[Zero080].Time;
							if (stats.Accel080 > span)
							{
								stats.Accel080 = span;
							}
						}
					}
					#endregion
					#region calculate 0-60
					if (track.Length > i + 1)
					{
						if (track[i].Speed == 0f && track[i + 1].Speed > 0f && track[i + 1].Speed < 20f)
						{
							Zero060 = i;
						}
						else if (track[i].Speed < 60f && track[i + 1].Speed > 60f)
						{
							TimeSpan span = track[i + 1].Time - track[Zero060].Time;
							if (stats.Accel060 > span)
							{
								stats.Accel060 = span;
							}
						}
					}
					#endregion
					#region calculate 0-30
					if (track.Length > i + 1)
					{
						if (track[i].Speed == 0f && track[i + 1].Speed > 0f && track[i + 1].Speed < 20f)
						{
							Zero030 = i;
						}
						else if (track[i].Speed < 30f && track[i + 1].Speed > 30f)
						{
							TimeSpan span = track[i + 1].Time - track[Zero030].Time;
							if (stats.Accel030 > span)
							{
								stats.Accel030 = span;
							}
						}
					}
					#endregion
					#region calculate distance
					if (i < track.Length - 1)
					{
						double tmpdist = GPSLib.GPSDistance(track[i].Longitude, track[i].Latitude, track[i + 1].Longitude, track[i + 1].Latitude);

						// Legs that give NaN or 1000 or more are left out of the distance, which
						// drops jumps between fixes.
						if (!double.IsNaN(tmpdist) && tmpdist < 1000)
						{
							stats.Distance = stats.Distance + tmpdist;
						}
						else
						{
							stats.Distance = stats.Distance + 0;
						}
					}
					#endregion
				}
				// The overall average divides by every record, the motion average by the moving
				// records only.
				stats.AverageSpeed = stats.AverageSpeed / track.Length;
				stats.AverageSpeedMotion = stats.AverageSpeedMotion / motionCount;
				stats.TimeStart = track[0].Time;
				stats.TimeIntervalTotal = track[track.Length - 1].Time - track[0].Time;
				stats.TimeIntervalNoSignal = stats.TimeIntervalTotal - (stats.TimeIntervalMotion + stats.TimeIntervalStop);
				noSignalPercent = (float)(stats.TimeIntervalNoSignal.TotalMilliseconds / stats.TimeIntervalTotal.TotalMilliseconds * 100d);

				FormStats f = new FormStats();
				// Speeds are labeled km/h whatever the unit setting; only the distance follows it.
				f.tbStats.Text = 
					"Time Start: \t" + stats.TimeStart.ToString("dd/MM/yyyy HH:mm.ss") +
					"\r\nTime Int. Total:\t" + TimeSpanToString(stats.TimeIntervalTotal) +
					"\r\nTime Int. Motion:\t" + TimeSpanToString(stats.TimeIntervalMotion) +
					"\r\nTime Int. Stop:\t" + TimeSpanToString(stats.TimeIntervalStop) +
					"\r\nTime No Signal:\t" + TimeSpanToString(stats.TimeIntervalNoSignal) + 
					" (" + noSignalPercent.ToString("0.0") + "%)" +
					"\r\nDistance:\t\t" + GPSLib.DistanceToString(stats.Distance, m_MeteringSystem) +
					"\r\nSpeed Max.:\t" + stats.MaximumSpeed.ToString("00.00") + " Km/h" +
					"\r\nSpeed Avg.:\t" + stats.AverageSpeed.ToString("00.00") + " Km/h" +
					"\r\nSpeed Avg. Motion:\t" + stats.AverageSpeedMotion.ToString("00.00") + " Km/h" +
					"\r\nAccel 0-30:\t\t" + stats.Accel030.TotalSeconds + " secs" +
					"\r\nAccel 0-60:\t\t" + stats.Accel060.TotalSeconds + " secs" +
					"\r\nAccel 0-80:\t\t" + stats.Accel080.TotalSeconds + " secs" +
					"\r\nAccel 0-100:\t" + stats.Accel0100.TotalSeconds + " secs" + 
					"\r\n";
				f.ShowDialog();
				f.Dispose();
			}
			else
			{
				MessageBox.Show("Track not loaded.");
			}
		}

		/// <summary>
		/// Line and Points are exclusive; clicking either flips both.
		/// </summary>
		private void menuItemMapTrackLine_Click(object sender, System.EventArgs e)
		{
			if (menuItemMapTrackLine.Checked)
			{
				menuItemMapTrackLine.Checked = false;
				menuItemMapTrackPoints.Checked = true;
			}
			else
			{
				menuItemMapTrackLine.Checked = true;
				menuItemMapTrackPoints.Checked = false;
			}
		}

		private void menuItemMapTrackPoints_Click(object sender, System.EventArgs e)
		{
			if (menuItemMapTrackPoints.Checked)
			{
				menuItemMapTrackPoints.Checked = false;
				menuItemMapTrackLine.Checked = true;
			}
			else
			{
				menuItemMapTrackPoints.Checked = true;
				menuItemMapTrackLine.Checked = false;
			}
		}

		/// <summary>
		/// Opens the GPS settings dialog filled from the fields, with 0 shown as Auto for port and
		/// baud rate, and applies the result on OK.
		/// </summary>
		private void menuItemFileOptions_Click(object sender, System.EventArgs e)
		{
			FormOptionsGPS fOptionsGPS = new FormOptionsGPS();

			if (m_ComPort == 0)
			{
				fOptionsGPS.cbComPort.Text = "Auto";
			}
			else
			{
				fOptionsGPS.cbComPort.Text = m_ComPort.ToString(CultureInfo.InvariantCulture);
			}
			if (m_BaudRate == 0)
			{
				fOptionsGPS.cbBaudRate.Text = "Auto";
			}
			else
			{
				fOptionsGPS.cbBaudRate.Text = m_BaudRate.ToString(CultureInfo.InvariantCulture);
			}
			fOptionsGPS.cbGPSSendInterval.Text = m_GPSSendInterval.ToString(CultureInfo.InvariantCulture);
			fOptionsGPS.cbGPSReceiveInterval.Text = m_GPSReceiveInterval.ToString(CultureInfo.InvariantCulture);
			fOptionsGPS.cbShowMyPosTo.SelectedIndex = m_ShowMyPosTo;
			fOptionsGPS.cbGPSEnabled.Checked = m_GPSEnabled;

			if (fOptionsGPS.ShowDialog() == DialogResult.OK)
			{
				if (fOptionsGPS.cbComPort.Text == "Auto")
				{
					m_ComPort = 0;
				}
				else
				{
					m_ComPort = Convert.ToInt16(fOptionsGPS.cbComPort.Text, CultureInfo.InvariantCulture);
				}
				if (fOptionsGPS.cbBaudRate.Text == "Auto")
				{
					m_BaudRate = 0;
				}
				else
				{
					m_BaudRate = Convert.ToInt32(fOptionsGPS.cbBaudRate.Text, CultureInfo.InvariantCulture);
				}

				m_GPSSendInterval = Convert.ToInt32(fOptionsGPS.cbGPSSendInterval.Text, CultureInfo.InvariantCulture);
				m_GPSReceiveInterval = Convert.ToInt32(fOptionsGPS.cbGPSReceiveInterval.Text, CultureInfo.InvariantCulture);
				// A new visibility choice is sent to the service at once, as the index plus one,
				// and kept only when the answer is "1".
				if (m_ShowMyPosTo != fOptionsGPS.cbShowMyPosTo.SelectedIndex)
				{
					string s = Inet.Get(
						"i.aspx?" +
						"a=st" +
						"&c=" + m_CustomerCode +
						"&s=" + (fOptionsGPS.cbShowMyPosTo.SelectedIndex + 1)
						);
					if (s != "1")
					{
						MessageBox.Show("Cannot update show to parameters. Please check your Internet connection");
					}
					else
					{
						m_ShowMyPosTo = fOptionsGPS.cbShowMyPosTo.SelectedIndex;
					}
				}

				// Ticking GPS on reopens the receiver with the new port and baud rate; unticking
				// it closes the port.
				if (fOptionsGPS.cbGPSEnabled.Checked)
				{
					if (!InitGPS())
					{
						MessageBox.Show("Cannot find GPS receiver. Please make sure it attached or Bluetooth connection is enabled and try again.");
						m_GPSEnabled = false;
					}
					else
					{
						m_GPSEnabled = true;
					}
				}
				else
				{
					if (!gl.Close())
					{
						MessageBox.Show("Error closing GPS.");
					}
					else
					{
						m_GPSEnabled = false;
					}
				}
			}
			fOptionsGPS.Dispose();
		}
	
		/// <summary>
		/// Opens the receiver with both port and baud rate when both are set, with the port alone
		/// when only it is set, or by searching; it then stores the port and rate GPSLib ended up
		/// with, so later saves keep a working pair.
		/// </summary>
		private bool InitGPS()
		{
			if (m_ComPort != 0 && m_BaudRate != 0)
			{
				if (!gl.Open(m_ComPort, m_BaudRate))
				{
					return false;
				}
			}
			else if (m_ComPort != 0)
			{
				if (!gl.Open(m_ComPort))
				{
					return false;
				}
			}
			else
			{
				if (!gl.Open())
				{
					return false;
				}
			}
			m_ComPort = gl.ComPort;
			m_BaudRate = gl.BaudRate;
			return true;
		}

		/// <summary>
		/// Hours, minutes and seconds with no padding and no days, e.g. 1 h 5 min 3 s becomes
		/// 1:5.3.
		/// </summary>
		private string TimeSpanToString(TimeSpan ts)
		{
			return ts.Hours.ToString(CultureInfo.InvariantCulture) + ":" + 
				ts.Minutes.ToString() + "." + 
				ts.Seconds.ToString();
		}

		/// <summary>
		/// Logs in with a blocking request whose login and password are URL-escaped; "ERROR"
		/// returns false, anything else goes to EndLogin.
		/// </summary>
		private bool InetLogin(string login, string password)
		{
			string s = Inet.Get(
				"i.aspx?" +
				"a=l&l=" + Uri.EscapeDataString(login) +
				"&p=" + Uri.EscapeDataString(password)
				);
			if (s != "ERROR")
			{
				EndLogin(s);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Non-blocking login with its own busy flag; the menu shows progress until EndLogin sets
		/// its text.
		/// </summary>
		private bool BeginLogin(string login, string password)
		{
			if (!m_bLoggingIn)
			{
				m_bLoggingIn = true;
				menuItemFileLogin.Text = "Logging in...";
				string get =
					"i.aspx?" +
					"a=l&l=" + Uri.EscapeDataString(login) +
					"&p=" + Uri.EscapeDataString(password);
				try
				{
					WebRequest request = WebRequest.Create(Inet.m_ServerAddress + get);
					RequestState rs = new RequestState();
					rs.request = request;
					request.BeginGetResponse(new AsyncCallback(LoginRespCallback), rs);
				}
				catch
				{
					m_bLoggingIn = false;
					return false;
				}
			}
			return true;
		}
		private void LoginRespCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				RequestState rs = (RequestState)(asynchronousResult.AsyncState);
				WebRequest request = rs.request;
				rs.response = request.EndGetResponse(asynchronousResult);
				Stream responseStream = rs.response.GetResponseStream();
				rs.responseStream = responseStream;
				responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(LoginReadCallBack), rs);
			}
			catch
			{
				MessageBox.Show("Inet response error while logging in.");
				m_bLoggingIn = false;
			}
		}
		private void LoginReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				RequestState rs = (RequestState)asyncResult.AsyncState;
				Stream responseStream = rs.responseStream;
				int read = responseStream.EndRead(asyncResult);
				if (read > 0)
				{
					rs.requestData.Append(Encoding.ASCII.GetString(rs.bufferRead, 0, read));
					responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(LoginReadCallBack), rs);
				}
				else
				{
					if (rs.requestData.Length > 0)
					{
						string strContent = rs.requestData.ToString();
						if (rs.request.RequestUri.Query.StartsWith("?a=l&l="))
						{
							this.BeginInvoke(new EndHandler(EndLogin), new object[] { strContent });
						}
						else
						{
							MessageBox.Show("Unknown request string while logging in.");
						}
					}
					responseStream.Close();
					m_bLoggingIn = false;
				}
			}
			catch
			{
				MessageBox.Show("Inet reading error while logging in.");
				m_bLoggingIn = false;
			}
		}
		/// <summary>
		/// "0" means wrong credentials and shows the login dialog again; "ERROR" or a non-number
		/// means no connection; a number is the customer code that marks the session as logged in.
		/// </summary>
		public void EndLogin(string resp)
		{
			int code;
			if (resp == "0")
			{
				menuItemFileLogin.Text = "Login/Register...";
				MessageBox.Show("Cannot login. Invalid login and/or password.");
				// ShowLoginDlg can log in again, which calls EndLogin again, until the user
				// cancels.
				ShowLoginDlg();
			}
			else if (resp == "ERROR" || !int.TryParse(resp, NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
			{
				menuItemFileLogin.Text = "Login/Register...";
				MessageBox.Show("Cannot login. Please check your internet connection.");
			}
			else
			{
				m_CustomerCode = code;
				menuItemFileLogin.Text = "Logout";
				this.Text = "Zalrevo (" + m_CustomerLogin + ")";
			}
		}
		/// <summary>
		/// Shows the login dialog, filled with the saved login and password when Remember me is on,
		/// and logs in with what was typed on OK; the two check boxes are stored after the attempt.
		/// </summary>
		private void ShowLoginDlg()
		{
			FormLogin f = new FormLogin();

			f.cbRememberMe.Checked = m_RememberMe;
			f.cbAutoLogin.Checked = m_AutoLogin;
			if (m_RememberMe)
			{
				f.tbLogin.Text = m_CustomerLogin;
				f.tbPassword.Text = m_CustomerPassword;
			}
			if (f.ShowDialog() == DialogResult.OK)
			{
				m_CustomerLogin = f.tbLogin.Text;
				m_CustomerPassword = f.tbPassword.Text;
				if (!InetLogin(m_CustomerLogin, m_CustomerPassword))
				{
					MessageBox.Show("Cannot login");
				}
				m_RememberMe = f.cbRememberMe.Checked;
				m_AutoLogin = f.cbAutoLogin.Checked;
				f.Dispose();
			}
		}

		/// <summary>
		/// Blocking send of msgSend to the joined room.
		/// </summary>
		private bool InetSendMessage()
		{
			string s = Inet.Get(
				"i.aspx?" +
				"a=ms" + 
				"&m=" + Uri.EscapeDataString(msgSend) + 
				"&c=" + m_CustomerCode +
				"&r=" + m_JoinedRoomCode
				);
			if (s != "ERROR")
			{
				EndSendMessage(s);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Non-blocking send through GetAsync; ReadCallBack routes the answer by its "?a=ms&amp;m="
		/// prefix.
		/// </summary>
		private bool BeginSendMessage()
		{
			return GetAsync(
				"i.aspx?" +
				"a=ms" + 
				"&m=" + Uri.EscapeDataString(msgSend) + 
				"&c=" + m_CustomerCode +
				"&r=" + m_JoinedRoomCode
				);
		}

		/// <summary>
		/// "1" means delivered, and the message goes at the top of the chat with the user's login.
		/// </summary>
		private void EndSendMessage(string resp)
		{
			if (resp == "1")
			{
				lock(tbChat)
				{
					tbChat.Text = m_CustomerLogin + "> " + msgSend + "\r\n" + tbChat.Text;
				}
			}
			else
			{
				MessageBox.Show("Cannot send message. Please check your internet connection");
			}
		}

		private bool InetGetMessages()
		{
			string s = Inet.Get(
				"i.aspx?" +
				"a=mg" + 
				"&c=" + m_CustomerCode +
				"&r=" + m_JoinedRoomCode
				);
			if (s != "ERROR")
			{
				EndGetMessages(s);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Polls new messages for the joined room, one request at a time.
		/// </summary>
		private bool BeginGetMessages()
		{
			if (!m_bGettingMessages)
			{
				m_bGettingMessages = true;
				string get =
					"i.aspx?" +
					"a=mg" + 
					"&c=" + m_CustomerCode +
					"&r=" + m_JoinedRoomCode;
				try
				{
					WebRequest request = WebRequest.Create(Inet.m_ServerAddress + get);
					RequestState rs = new RequestState();
					rs.request = request;
					request.BeginGetResponse(new AsyncCallback(GetMessagesRespCallback), rs);
				}
				catch
				{
					m_bGettingMessages = false;
					return false;
				}
			}
			return true;
		}
		private void GetMessagesRespCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				RequestState rs = (RequestState)(asynchronousResult.AsyncState);
				WebRequest request = rs.request;
				rs.response = request.EndGetResponse(asynchronousResult);
				Stream responseStream = rs.response.GetResponseStream();
				rs.responseStream = responseStream;
				responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(GetMessagesReadCallBack), rs);
			}
			catch
			{
				MessageBox.Show("Inet response error while getting new messages");
				m_bGettingMessages = false;
			}
		}
		private void GetMessagesReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				RequestState rs = (RequestState)asyncResult.AsyncState;
				Stream responseStream = rs.responseStream;
				int read = responseStream.EndRead(asyncResult);
				if (read > 0)
				{
					rs.requestData.Append(Encoding.ASCII.GetString(rs.bufferRead, 0, read));
					responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(GetMessagesReadCallBack), rs);
				}
				else
				{
					if (rs.requestData.Length > 0)
					{
						string strContent = rs.requestData.ToString();
						if (rs.request.RequestUri.Query.StartsWith("?a=mg&c="))
						{
							this.BeginInvoke(new EndHandler(EndGetMessages), new object[] { strContent });
						}
						else
						{
							MessageBox.Show("Unknown request string while getting new messages");
						}
					}
					responseStream.Close();
					m_bGettingMessages = false;
				}
			}
			catch
			{
				MessageBox.Show("Inet reading error while getting new messages");
				m_bGettingMessages = false;
			}
		}
		/// <summary>
		/// The answer is pairs of lines, sender and text, each put at the top of the chat, so the
		/// last one read ends up first; "0" means nothing new.
		/// </summary>
		private void EndGetMessages(string resp)
		{
			string line = "";
			string msg = "";

			if (resp != "0" && resp != "ERROR")
			{
				StringReader sr = new StringReader(resp);
				while ((line = sr.ReadLine()) != null)
				{
					msg = sr.ReadLine();
					if (line != null)
					{
						lock(tbChat)
						{
							tbChat.Text = line + "> " + msg + "\r\n" + tbChat.Text;
						}
					}
				}
			}
			else if (resp == "ERROR")
			{
				MessageBox.Show("Cannot get new messages. Please check your internet connection");
			}
		}

		/// <summary>
		/// Blocking room list download, used after creating a room so the new room is in arRooms
		/// before it is joined.
		/// </summary>
		private bool InetGetRoomList()
		{
			cbRooms.Items.Clear();
			cbRooms.Items.Add("Updating...");
			cbRooms.SelectedIndex = 0;
			string s = Inet.Get(
				"i.aspx?" +
				"a=rl"
				);
			if (s != "ERROR")
			{
				EndGetRoomList(s);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Non-blocking room list download; Join stays disabled until the read finishes and
		/// EnableJoin runs on the window's thread.
		/// </summary>
		private bool BeginGetRoomList()
		{
			if (!m_bGettingRoomList)
			{
				m_bGettingRoomList = true;
				btnJoin.Enabled = false;

				lock(cbRooms)
				{
					cbRooms.Items.Clear();
					cbRooms.Items.Add("Updating...");
					cbRooms.SelectedIndex = 0;
				}

				string get =
					"i.aspx?" +
					"a=rl";
				try
				{
					WebRequest request = WebRequest.Create(Inet.m_ServerAddress + get);
					RequestState rs = new RequestState();
					rs.request = request;
					request.BeginGetResponse(new AsyncCallback(GetRoomListRespCallback), rs);
				}
				catch
				{
					cbRooms.Items.Clear();
					m_bGettingRoomList = false;
					return false;
				}
			}
			return true;
		}
		private void GetRoomListRespCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				RequestState rs = (RequestState)(asynchronousResult.AsyncState);
				WebRequest request = rs.request;
				rs.response = request.EndGetResponse(asynchronousResult);
				Stream responseStream = rs.response.GetResponseStream();
				rs.responseStream = responseStream;
				responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(GetRoomListReadCallBack), rs);
			}
			catch
			{
				MessageBox.Show("Inet response error while getting room list.");
				m_bGettingRoomList = false;
			}
		}
		private void GetRoomListReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				RequestState rs = (RequestState)asyncResult.AsyncState;
				Stream responseStream = rs.responseStream;
				int read = responseStream.EndRead(asyncResult);
				if (read > 0)
				{
					rs.requestData.Append(Encoding.ASCII.GetString(rs.bufferRead, 0, read));
					responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(GetRoomListReadCallBack), rs);
				}
				else
				{
					if (rs.requestData.Length > 0)
					{
						string strContent = rs.requestData.ToString();
						if (rs.request.RequestUri.Query.StartsWith("?a=rl"))
						{
							this.BeginInvoke(new EndHandler(EndGetRoomList), new object[] { strContent });
						}
						else
						{
							MessageBox.Show("Unknown request string");
						}
					}
					responseStream.Close();
					m_bGettingRoomList = false;
					// Join is enabled again even when the answer was empty.
					this.BeginInvoke(new MethodInvoker(EnableJoin));
				}
			}
			catch
			{
				MessageBox.Show("Inet reading error while getting room list.");
				m_bGettingRoomList = false;
			}
		}
		/// <summary>
		/// Rebuilds arRooms and the room combo box from records of four lines, code, name, password
		/// and user count; index 0 is a header of code 0 so combo index and list index match, and
		/// rooms with a password get a trailing *. The current room is selected again and the users
		/// list marked for refresh.
		/// </summary>
		private void EndGetRoomList(string resp)
		{
			if (resp == "0")
			{
				MessageBox.Show("Error updating room list.");
			}
			else if (resp == "ERROR")
			{
				MessageBox.Show("Internet error while updating room list.");
			}
			else
			{
				string line;
				Room r;
				StringReader sr = new StringReader(resp);

				lock(arRooms)
				{
					arRooms.Clear();
					r.Code = 0;
					r.Name = "    - Room List -";
					r.Password = "";
					r.NumUsers = 0;
					arRooms.Add(r);

					while ((line = sr.ReadLine()) != null)
					{
						try
						{
							r.Code = Convert.ToInt32(line, CultureInfo.InvariantCulture);
							r.Name = sr.ReadLine();
							r.Password = sr.ReadLine();
							r.NumUsers = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
							if (r.Code > 0 && r.Name != null)
							{
								arRooms.Add(r);
							}
						}
						catch
						{
							MessageBox.Show("Cannot decode received room list.");
						}
					}

					lock(cbRooms)
					{
						cbRooms.Items.Clear();
						string haspass = "";
						foreach (Room room in arRooms)
						{
							if (room.Password == "")
							{
								haspass = "";
							}
							else
							{
								haspass = "*";
							}
							if (room.Code != 0)
							{
								// A room named Lake with 3 users and a password shows as "Lake (3)
								// *".
								cbRooms.Items.Add(
										room.Name + " (" + 
										room.NumUsers.ToString(CultureInfo.InvariantCulture) + 
										") " + 
										haspass
									);
							}
							else
							{
								cbRooms.Items.Add(
										room.Name + " " + 
										haspass
									);
							}
						}

						if (m_CurrentRoomCode > 0)
						{
							int i = 0;
							foreach (Room room in arRooms)
							{
								if (m_CurrentRoomCode == room.Code)
								{
									// Selecting by code keeps the same room chosen even when its
									// place in the list changed; a changed index also runs
									// cbRooms_SelectedIndexChanged.
									cbRooms.SelectedIndex = i;
									break;
								}
								i++;
							}
						}
						else
						{
							cbRooms.SelectedIndex = 0;
						}
					}
				}
				m_bNeedUpdateRoomUsersList = true;
			}
		}

		/// <summary>
		/// Joins m_CurrentRoomCode with a blocking request once any room password is settled: the
		/// typed password is compared with the value from the room list, repeating until it matches
		/// or the dialog is cancelled. Returns false only when the request fails; a cancelled
		/// password, or a room not in the list, returns true without joining.
		/// </summary>
		private bool InetJoinRoom()
		{
			bool ok = false;
			
			lock(arRooms)
			{
				foreach (Room room in arRooms)
				{
					if (room.Code == m_CurrentRoomCode)
					{
						if (room.Password != "")
						{
							FormRoomPassword fRoomPassword;
							while (true)
							{
								fRoomPassword = new FormRoomPassword();
								if (fRoomPassword.ShowDialog() != DialogResult.OK)
								{
									break;
								}
								if (fRoomPassword.tbRoomPassword.Text == room.Password)
								{
									ok = true;
									break;
								}
								MessageBox.Show("Invalid room password. Please try again or cancel joining room.");
							}
							fRoomPassword.Dispose();
							break;
						}
						else
						{
							ok = true;
							break;
						}
					}
				}
			}
					
			if (ok)
			{
				string s = Inet.Get(
					"i.aspx?" +
					"a=jr" +
					"&c=" + m_CustomerCode + 
					"&r=" + m_CurrentRoomCode
					);
				if (s != "ERROR")
				{
					EndJoinRoom(s);
				}
				else
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Non-blocking join through GetAsync, routed back by the "?a=jr&amp;c=" prefix.
		/// </summary>
		private bool BeginJoinRoom()
		{
			return GetAsync(
				"i.aspx?" +
				"a=jr" +
				"&c=" + m_CustomerCode + 
				"&r=" + m_CurrentRoomCode
				);
		}
		/// <summary>
		/// Any answer other than "0" or "ERROR" is success: the chat notes the join, Join becomes
		/// Leave, and the room list is refreshed on the next tick.
		/// </summary>
		private void EndJoinRoom(string resp)
		{
			if (resp == "0")
			{
				MessageBox.Show("Cannot join room.");
			}
			else if (resp == "ERROR")
			{
				MessageBox.Show("Cannot join room. Please check your internet connection.");
			}
			else
			{
				lock(arRooms)
				{
					foreach (Room room in arRooms)
					{
						if (room.Code == m_CurrentRoomCode)
						{
							lock(tbChat.Text)
							{
								tbChat.Text = m_CustomerLogin + "> Joined <" + room.Name + "> Room\r\n" + tbChat.Text;
							}
							break;
						}
					}
				}
				btnJoin.Text = "Leave";
				m_JoinedRoomCode = m_CurrentRoomCode;
				m_RoomListTimer = 0;
			}
		}

		/// <summary>
		/// Leaves the joined room; the empty m parameter keeps the query starting with
		/// "?a=er&amp;m=", the prefix ReadCallBack routes on.
		/// </summary>
		private bool InetExitRoom()
		{
			string s = Inet.Get(
				"i.aspx?" +
				"a=er" +
				"&m=" +
				"&c=" + m_CustomerCode
				);
			if (s != "ERROR")
			{
				EndExitRoom(s);
			}
			else
			{
				return false;
			}
			return true;
		}
		private bool BeginExitRoom()
		{
			return GetAsync(
				"i.aspx?" +
				"a=er" +
				"&m=" +
				"&c=" + m_CustomerCode
				);
		}
		/// <summary>
		/// "1" means left: the chat notes it, the button reads Join again and no room is joined.
		/// </summary>
		private void EndExitRoom(string resp)
		{
			if (resp == "1")
			{
				lock(arRooms)
				{
					foreach (Room room in arRooms)
					{
						if (room.Code == m_JoinedRoomCode)
						{
							lock(tbChat.Text)
							{
								tbChat.Text = m_CustomerLogin + "> Exited <" + room.Name + "> Room\r\n" + tbChat.Text;
							}
							break;
						}
					}
				}
				btnJoin.Text = "Join";
				m_JoinedRoomCode = 0;
				m_RoomListTimer = 0;
			}
			else
			{
				MessageBox.Show("Cannot exit room. Please check your internet connection");
			}
		}

		/// <summary>
		/// Creates a room with a URL-escaped name and password; EndNewRoom then makes it current
		/// and joins it.
		/// </summary>
		private bool InetNewRoom(string roomname, string roompassword)
		{
			string s = Inet.Get(
				"i.aspx?" +
				"a=cr" +
				"&r=" + Uri.EscapeDataString(roomname) +
				"&p=" + Uri.EscapeDataString(roompassword) +
				"&c=" + m_CustomerCode
				);
			if (s != "ERROR")
			{
				EndNewRoom(s);
				return true;
			}
			else
			{
				return false;
			}
		}
		private bool BeginNewRoom(string roomname, string roompassword)
		{
			return GetAsync(
				"i.aspx?" +
				"a=cr" +
				"&r=" + Uri.EscapeDataString(roomname) +
				"&p=" + Uri.EscapeDataString(roompassword) +
				"&c=" + m_CustomerCode
				);
		}
		/// <summary>
		/// A numeric answer other than 0 is the new room's code; the room list is loaded before
		/// joining because InetJoinRoom looks up the room and its password in arRooms.
		/// </summary>
		private void EndNewRoom(string resp)
		{
			int code;
			if (resp == "0" || !int.TryParse(resp, NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
			{
				MessageBox.Show("Cannot create new room.");
			}
			else
			{
				m_CurrentRoomCode = code;
				if (!InetGetRoomList())
				{
					MessageBox.Show("Cannot begin getting room list.");
				}
				if (!InetJoinRoom())
				{
					MessageBox.Show("Cannot begin joining room.");
				}
			}
		}
		
		/// <summary>
		/// Logs in when logged out; when logged in, logs out locally by clearing the code and
		/// automatic login, with no request to the service.
		/// </summary>
		private void menuItemFileLogin_Click(object sender, System.EventArgs e)
		{
			if (m_CustomerCode == 0)
			{
				ShowLoginDlg();
			}
			else
			{
				m_CustomerCode = 0;
				m_AutoLogin = false;
				menuItemFileLogin.Text = "Login/Register...";
				this.Text = "Zalrevo";
			}
		}

		/// <summary>
		/// Moves to the next zoom level, at most 16, using an existing entry with the same MapCode
		/// at that level or adding one centered on the current entry's first calibration point;
		/// e.g. code 1 at level 5 goes to the entry with code 1 and level 6.
		/// </summary>
		private void menuItemMapZoomIn_Click(object sender, System.EventArgs e)
		{
			bool bFound = false;
			if (m_CurrMap != 0)
			{
				// Raised first and put back if over the limit.
				zoomlevel++;
				if (zoomlevel > 16)
				{
					zoomlevel = 16;
					MessageBox.Show("You have reached maximum zoom level.");
					return;
				}

				for (int i = 0; i < map.Length; i++)
				{
					if (map[i].MapCode == map[m_CurrMap-1].MapCode && map[i].MapLastZoomLevel == zoomlevel)
					{
						m_CurrMap = i + 1;
						SetMap(m_CurrMap);
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					// Needs at least one calibration point; the new entry's tiles go into their
					// own zoom folder.
					AddMap(map[m_CurrMap-1].MapName, map[m_CurrMap-1].MapCode, map[m_CurrMap-1].cpoints[0].Latitude, map[m_CurrMap-1].cpoints[0].Longitude, zoomlevel);
					SetMap(m_CurrMap);
				}
			}
		}

		/// <summary>
		/// Mirror of zoom in, down to level 1.
		/// </summary>
		private void menuItemMapZoomOut_Click(object sender, System.EventArgs e)
		{
			bool bFound = false;
			if (m_CurrMap != 0)
			{
				zoomlevel--;
				if (zoomlevel < 1)
				{
					zoomlevel = 1;
					MessageBox.Show("You have reached minimum zoom level.");
					return;
				}

				for (int i = 0; i < map.Length; i++)
				{
					if (map[i].MapCode == map[m_CurrMap-1].MapCode && map[i].MapLastZoomLevel == zoomlevel)
					{
						m_CurrMap = i + 1;
						SetMap(m_CurrMap);
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					AddMap(map[m_CurrMap-1].MapName, map[m_CurrMap-1].MapCode, map[m_CurrMap-1].cpoints[0].Latitude, map[m_CurrMap-1].cpoints[0].Longitude, zoomlevel);
					SetMap(m_CurrMap);
				}
			}
		}

		/// <summary>
		/// Repaints through MyPaint, which draws with its own Graphics rather than the one in the
		/// event.
		/// </summary>
		private void FormMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			MyPaint();
		}

		/// <summary>
		/// Shows or hides every chat control; showing them resets the room list countdown so the
		/// list loads on the next tick.
		/// </summary>
		private void menuItemPeopleChat_Click(object sender, System.EventArgs e)
		{
			if (menuItemPeopleChat.Checked)
			{
				cbRooms.Visible = false;
				cbRoomUsers.Visible = false;
				btnJoin.Visible = false;
				btnCreateNew.Visible = false;
				btnAddToFriends.Visible = false;
				tbChat.Visible = false;
				tbMessage.Visible = false;
				btnSend.Visible = false;
				menuItemPeopleChat.Checked = false;
			}
			else
			{
				cbRooms.Visible = true;
				cbRoomUsers.Visible = true;
				btnJoin.Visible = true;
				btnCreateNew.Visible = true;
				btnAddToFriends.Visible = true;
				tbChat.Visible = true;
				tbMessage.Visible = true;
				btnSend.Visible = true;
				
				m_RoomListTimer = 0;
				menuItemPeopleChat.Checked = true;
			}
		}

		private void menuItemMapViewUsers_Click(object sender, System.EventArgs e)
		{
			if (menuItemMapViewUsers.Checked)
			{
				menuItemMapViewUsers.Checked = false;
			}
			else
			{
				menuItemMapViewUsers.Checked = true;
			}
		}

		/// <summary>
		/// Applies the unit system and button settings on OK; they reach the registry at the next
		/// SaveProgData.
		/// </summary>
		private void menuItemStartSettingsGeneral_Click(object sender, System.EventArgs e)
		{
			FormOptionsGeneral fOptionsGeneral = new FormOptionsGeneral();
			fOptionsGeneral.cbMeteringSystem.SelectedIndex = m_MeteringSystem;
			fOptionsGeneral.cbButtons.Checked = m_PDAButtonsEnabled;
			if (fOptionsGeneral.ShowDialog() == DialogResult.OK)
			{
				m_MeteringSystem = fOptionsGeneral.cbMeteringSystem.SelectedIndex;
				m_PDAButtonsEnabled = fOptionsGeneral.cbButtons.Checked;
			}
			fOptionsGeneral.Dispose();
		}

		/// <summary>
		/// Derives the drawing scale and client size from the screen, not from the form: ResK is 2
		/// when the shorter screen side is 480, and the client height is the screen height minus 52
		/// pixels per 240 rows, so 240 by 320 gives 240 by 268 and 480 by 640 gives 480 by 536. The
		/// scroll bars are then sized and placed along the right and bottom edges.
		/// </summary>
		private void FormMain_Resize(object sender, System.EventArgs e)
		{
			int scroll_size;
			ResK = 1;
			if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height && 
				System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width == 480)
			{
				ResK = 2;
			}
			else if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height && 
				System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height == 480)
			{
				ResK = 2;
			}
			
			// calc client size
			m_cxClientSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
			m_cyClientSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - (52 * (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 240));
			if (m_cxClientSize < m_cyClientSize)
			{
				// Bar thickness is a thirtieth of the client width in portrait and of the screen
				// height otherwise, 8 pixels on a 240-pixel-wide portrait screen.
				scroll_size = m_cxClientSize / 30;
			}
			else
			{
				scroll_size = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 30;
			}

			// set window rect
			rectWindow.Width = m_cxClientSize;
			rectWindow.Height = m_cyClientSize;
				
			// scroller configuration
			vScrollBar.Width = scroll_size;
			if (m_cxClientSize < m_cyClientSize)
			{
				// Portrait and landscape differ by one pixel in bar height and placement.
				vScrollBar.Height = m_cyClientSize - vScrollBar.Width + 2;
			}
			else
			{
				vScrollBar.Height = m_cyClientSize - vScrollBar.Width + 1;
			}
			vScrollBar.Left = m_cxClientSize - vScrollBar.Width;
			vScrollBar.Top = 0;
			hScrollBar.Width = m_cxClientSize;
			hScrollBar.Height = scroll_size;
			hScrollBar.Left = 0;
			if (m_cxClientSize < m_cyClientSize)
			{
				hScrollBar.Top = m_cyClientSize - hScrollBar.Height + 1;
			}
			else
			{
				hScrollBar.Top = m_cyClientSize - hScrollBar.Height;
			}
		}

		private void menuItemPeopleSearch_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Starts a GET with no busy flag, used for join, exit, create and send; the answer comes
		/// back through RespCallback and ReadCallBack. False means the request could not be
		/// started.
		/// </summary>
		public bool GetAsync(string getstring)
		{
			try
			{
				WebRequest request = WebRequest.Create(Inet.m_ServerAddress + getstring);
				RequestState rs = new RequestState();
				rs.request = request;
				request.BeginGetResponse(new AsyncCallback(RespCallback), rs);
			}
			catch
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Starts reading the body on the worker thread once the headers arrive.
		/// </summary>
		private void RespCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				RequestState rs = (RequestState)(asynchronousResult.AsyncState);
				WebRequest request = rs.request;
				rs.response = request.EndGetResponse(asynchronousResult);
				Stream responseStream = rs.response.GetResponseStream();
				rs.responseStream = responseStream;
				responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(ReadCallBack), rs);
			}
			catch
			{
				MessageBox.Show("Inet response error");
			}
		}
		/// <summary>
		/// Reads the body to its end, then picks the End handler by the start of the query and runs
		/// it on the window's thread; an unrecognized query only shows a message.
		/// </summary>
		private void ReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				RequestState rs = (RequestState)asyncResult.AsyncState;
				Stream responseStream = rs.responseStream;
				int read = responseStream.EndRead(asyncResult);
				if (read > 0)
				{
					rs.requestData.Append(Encoding.ASCII.GetString(rs.bufferRead, 0, read));
					responseStream.BeginRead(rs.bufferRead, 0, RequestState.BUFFER_SIZE, new AsyncCallback(ReadCallBack), rs);
				}
				else
				{
					if (rs.requestData.Length > 0)
					{
						string strContent = rs.requestData.ToString();
						if (rs.request.RequestUri.Query.StartsWith("?a=jr&c="))
						{
							this.BeginInvoke(new EndHandler(EndJoinRoom), new object[] { strContent });
						}
						else if (rs.request.RequestUri.Query.StartsWith("?a=er&m="))
						{
							this.BeginInvoke(new EndHandler(EndExitRoom), new object[] { strContent });
						}
						else if (rs.request.RequestUri.Query.StartsWith("?a=cr&r="))
						{
							this.BeginInvoke(new EndHandler(EndNewRoom), new object[] { strContent });
						}
						else if (rs.request.RequestUri.Query.StartsWith("?a=ms&m="))
						{
							this.BeginInvoke(new EndHandler(EndSendMessage), new object[] { strContent });
						}
						else
						{
							MessageBox.Show("Unknown request string");
						}
					}
					responseStream.Close();
				}
			}
			catch
			{
				MessageBox.Show("Inet reading error");
			}
		}

		/// <summary>
		/// Joins the selected room or, when a room is joined, leaves it; both need a login and a
		/// selected room.
		/// </summary>
		private void btnJoin_Click(object sender, System.EventArgs e)
		{
			if (m_CustomerCode > 0)
			{
				if (m_CurrentRoomCode > 0)
				{
					if (m_JoinedRoomCode == 0)
					{
						if (!InetJoinRoom())
						{
							MessageBox.Show("Cannot start joining room.");
						}
						else
						{
							tbMessage.Focus();
						}
					}
					else
					{
						if (!InetExitRoom())
						{
							MessageBox.Show("Cannot start exiting room.");
						}
					}
				}
				else
				{
					MessageBox.Show("Please select a room before joining.");
				}
			}
			else
			{
				MessageBox.Show("Please login before joining room.");
			}
		}

		/// <summary>
		/// Asks for a name and password and creates the room with a blocking request.
		/// </summary>
		private void btnCreateNew_Click(object sender, System.EventArgs e)
		{
			FormNewRoom fm = new FormNewRoom();
			if (fm.ShowDialog() == DialogResult.OK)
			{
				if (!InetNewRoom(fm.tbRoomName.Text, fm.tbRoomPass.Text))
				{
					MessageBox.Show("Cannot begin creating new room.");
				}
			}
			fm.Dispose();
		}

		/// <summary>
		/// Sends the typed message to the joined room; line breaks from the Return key are removed
		/// and an empty message is not sent. The text moves to msgSend before the box is cleared,
		/// since EndSendMessage echoes msgSend.
		/// </summary>
		private void btnSend_Click(object sender, System.EventArgs e)
		{
			if (m_CustomerCode > 0)
			{
				if (m_JoinedRoomCode > 0)
				{
					tbMessage.Text = tbMessage.Text.Replace("\r\n", "");
					if (tbMessage.Text != "")
					{
						msgSend = tbMessage.Text;
						tbMessage.Text = "";
						tbMessage.Focus();
						if (!InetSendMessage())
						{
							MessageBox.Show("Cannot start sending message.");
						}
					}
				}
				else
				{
					MessageBox.Show("Please join a room before sending a messages.");
				}
			}
			else
			{
				MessageBox.Show("Please login before sending a messages.");
			}
		}

		private void tbMessage_GotFocus(object sender, System.EventArgs e)
		{
		}

		private void tbMessage_LostFocus(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Return in the message box sends, like the Send button.
		/// </summary>
		private void tbMessage_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyData)
			{
				case System.Windows.Forms.Keys.Return:
					btnSend_Click(null, null);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// The chat log takes no focus and passes it on to the message box.
		/// </summary>
		private void tbChat_GotFocus(object sender, System.EventArgs e)
		{
			tbMessage.Focus();
		}

		/// <summary>
		/// Index 0 is the header and does nothing; choosing a room makes it current, leaves a
		/// different joined room, and forces a user download with a rebuilt users list on the next
		/// tick.
		/// </summary>
		private void cbRooms_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (cbRooms.SelectedIndex > 0)
			{
				m_CurrentRoomCode = ((Room)arRooms[cbRooms.SelectedIndex]).Code;
					
				if (m_JoinedRoomCode > 0 && m_JoinedRoomCode != m_CurrentRoomCode)
				{
					if (!InetExitRoom())
					{
						MessageBox.Show("Cannot start exiting room.");
					}
				}
				m_bNeedUpdateRoomUsersList = true;
				m_GPSReceiveTimer = 0;
			}
		}

		/// <summary>
		/// Asks PInvoke to run a program 30 seconds from now and reports a failure.
		/// </summary>
		private void menuItemTest_Click(object sender, System.EventArgs e)
		{
			DateTime dt = new DateTime();
			dt = DateTime.Now;
			dt = dt.AddSeconds(30);
			if (!PInvoke.RunAppAtTime("pword.exe", dt))
			{
				MessageBox.Show("Cannot shedule run app.");
			}
		}


		#region Network Helper
		// The answers come on other threads; the End handlers change the controls, so they are
		// handed to the window's thread.
		private delegate void EndHandler(string resp);

		/// <summary>
		/// Runs on the window's thread through BeginInvoke once the room list read ends.
		/// </summary>
		private void EnableJoin()
		{
			btnJoin.Enabled = true;
		}

		/// <summary>
		/// State for one asynchronous request, passed as AsyncState to each callback: the request
		/// and response, the response stream, a 1024-byte read buffer, and requestData, where the
		/// text of the answer builds up.
		/// </summary>
		public class RequestState
		{
			public const int BUFFER_SIZE = 1024; 
			public StringBuilder requestData;
			public byte[] bufferRead;
			public WebRequest request;
			public WebResponse response;
			public Stream responseStream;

			public RequestState()
			{
				bufferRead = new byte[BUFFER_SIZE];
				requestData = new StringBuilder("");
				request = null;
				responseStream = null;
			}
		}
		#endregion

		/// <summary>
		/// Edge at which AddMapPart grows the grid, passed to it as an int; AddMapPart has no
		/// branch for Center.
		/// </summary>
		private enum PartPosEnum : int
		{
			Center = 0,
			Left = 1,
			Right = 2,
			Top = 3,
			Bottom = 4,
		}
	}
}
