/*
 * Runs a square, borderless SDL display that shows one of five screens: a heading-up map, a
 * relative-elevation grid, a two-needle bearing dial, a settings menu or an about screen. Aircraft
 * values come from Global.GlobVars and requests sent through SCH. MainLoop drains window events,
 * and once more than framedelay milliseconds have passed it requests aircraft data and renders the
 * current OpMode. Once a second it runs Logic, which sets warning_msg, speaks callouts, can force
 * the REL screen and sends UDP alert strings; every four seconds it re-requests the 8x8 elevation
 * grid, whose replies fill groundtiles asynchronously. Mouse hotspots and joystick buttons both
 * resolve to a TAWS_Buttons index handled by ProcessButton, which changes mode, zoom, bearing
 * sources and the fmodes inhibit flags that Logic and DrawMENU read. All layout uses a 512x512
 * design space scaled by xAspect and yAspect to the real window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Debug = System.Diagnostics.Debug;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Speech.Synthesis;
using System.Diagnostics;
using System.Timers;

using GMap.NET.WindowsForms;
using GMap.NET;
using GMap.NET.MapProviders;

using LockheedMartin.Prepar3D.SimConnect;

using SDL2;
using System.Data.Odbc;
using Timer = System.Windows.Forms.Timer;
using Networking;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace TAWS
{
    class TAWS_RMI
    {
        /// <summary>
        /// Channel masks for the 32-bit surface made in InitializeDisplay, with red in the high
        /// byte and alpha in the low byte.
        /// </summary>
        public const uint rmask = 0xff000000;
        public const uint gmask = 0x00ff0000;
        public const uint bmask = 0x0000ff00;
        public const uint amask = 0x000000ff;

        /// <summary>
        /// Sent from PollMessages so that a press in the top strip lets Windows drag the borderless
        /// window as if its caption had been grabbed.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HTCAPTION = 0x2;
        /// <summary>
        /// SetWindowPos flags; MainLoop combines SWP_NOMOVE and SWP_NOSIZE so re-asserting the
        /// topmost order leaves position and size unchanged.
        /// </summary>
        private const Int16 SWP_NOMOVE = 0x0002;
        private const Int16 SWP_NOSIZE = 0x0001;
        private const Int16 SWP_NOZORDER = 0x0004;
        private const int SWP_SHOWWINDOW = 0x0040;
        private const int HWND_TOPMOST = -1;
        /// <summary>
        /// Window and renderer handles filled by SDL_CreateWindowAndRenderer; every texture field
        /// below is created on prenderer, so none of them can be used before InitializeDisplay.
        /// </summary>
        private IntPtr pwin;
        private IntPtr prenderer;
        private IntPtr pbezel;
        private IntPtr pcomp;
        private IntPtr prose;
        private IntPtr ptop;
        /// <summary>
        /// Point at one of the coloured needle textures below; RenderToScreen reassigns them each
        /// RMI frame from the selected bearing source.
        /// </summary>
        private IntPtr brg1_needle;
        private IntPtr brg2_needle;
        private IntPtr marker;
        private IntPtr pullup;
        private IntPtr caution;
        private IntPtr pabout;
        private IntPtr brg1_white;
        private IntPtr brg1_magenta;
        private IntPtr brg1_cyan;
        private IntPtr brg1_green;
        private IntPtr brg2_white;
        private IntPtr brg2_magenta;
        private IntPtr brg2_cyan;
        private IntPtr brg2_green;
        /// <summary>
        /// TTF handles opened in InitializeVars; fontAIRAC opens the same file at the same size as
        /// font22 and is used only for the AIRAC lines on the TEST screen.
        /// </summary>
        private IntPtr font32;
        private IntPtr font22;
        private IntPtr font16;
        private IntPtr fontAIRAC;
        /// <summary>
        /// Target bearings for the two needles, read from the selected sources on each RMI frame.
        /// </summary>
        private float hdgBRG1;
        private float hdgBRG2;
        /// <summary>
        /// Off-screen map control that is never shown; it renders map images into mapBMP and
        /// converts between pixels and lat/lon for the airport overlay and the elevation grid
        /// requests.
        /// </summary>
        private GMapControl gmap;
        private Bitmap mapBMP;
        private Bitmap comp;

        /// <summary>
        /// Toggled with Ctrl+B and stored in the settings; when true the bezel texture is drawn
        /// over everything else.
        /// </summary>
        private bool showbezel;
        /// <summary>
        /// Index into zfactors and zdisplays at the same time; ProcessButton clamps it to 0..6.
        /// </summary>
        private int zindex;
        /// <summary>
        /// Selects the branch RenderToScreen draws; the name of the current value is also printed
        /// at the top left of every screen.
        /// </summary>
        private enum OpMode { TOPO, REL, RMI, MENU, TEST };
        private enum FUNCTION_MODE { NORM, INH };
        private enum FLIGHT_STATUS { ON_GROUND, TAKEOFF, INFLIGHT, DESCENT, LANDING };
        private enum WARNING_MSG { NO_WARNING, PULL_UP, CAUTION_TERRAIN};
        /// <summary>
        /// LAST aliases GPS, so cycling a source past GPS wraps back to ADF.
        /// </summary>
        private enum BRG_Mode { ADF, VOR1, VOR2, GPS, LAST = GPS };
        BRG_Mode BRG_Mode1 = BRG_Mode.ADF;
        BRG_Mode BRG_Mode2 = BRG_Mode.VOR1;
        /// <summary>
        /// Whether DrawRoute draws each bearing line on the map screens; outside RMI the BRG1 and
        /// BRG2 buttons toggle these flags.
        /// </summary>
        private bool ShowBRG1 = false;
        private bool ShowBRG2 = false;
        /// <summary>
        /// Either 0 or 1, flipped by VUE; 1 magnifies the top-centre of the map and moves the
        /// aircraft marker lower on screen.
        /// </summary>
        private int viewmode;
        /// <summary>
        /// Displayed needle angles, which step toward hdgBRG1 and hdgBRG2 on each frame rather than
        /// jumping.
        /// </summary>
        private float brg1_value = 0f;
        private float brg2_value = 0f;
        /// <summary>
        /// Order matters: index k of hotspots and line k of the settings file both resolve to the
        /// member with value k, so reordering this enum remaps every button.
        /// </summary>
        internal enum TAWS_Buttons : int { TERR, TOPO, TFC, AUX, M, RMI, BRG1, BRG2, VUE, UP, DOWN};

        /// <summary>
        /// Static so it can be cleared from anywhere; window close, Ctrl+X, the demo limit and the
        /// finalizer all set it false, which ends MainLoop.
        /// </summary>
        public static bool running = false;
        /// <summary>
        /// Starting in TEST makes the first rendered screen the about screen with the AIRAC lines.
        /// </summary>
        private OpMode mode = OpMode.TEST;
        /// <summary>
        /// The screen to return to when M is pressed again inside MENU.
        /// </summary>
        private OpMode prevmode;

        /// <summary>
        /// Source rectangle for every full-window texture copy; InitializeDisplay sets it to
        /// 648x648, and DrawMENU declares a local of the same name that hides it.
        /// </summary>
        private SDL.SDL_Rect srcrect;

        SimConnectHelper.SimConnectHelper SCH = new SimConnectHelper.SimConnectHelper();
        /// <summary>
        /// Elevation grid geometry: 8 blocks per row, 64 blocks in all, and each block carries
        /// 10x10 samples, so 80 sample columns span the 512 px map (6.4 px per sample).
        /// </summary>
        private static float totalElevationBPR = 8;
        private static float totalElevationCols = totalElevationBPR * 10;
        private static float totalElevationBlocks = totalElevationBPR * totalElevationBPR;
        /// <summary>
        /// Indexed by request id, 0..63; entries stay null until their reply arrives, and
        /// DrawElevationGrid skips the null ones.
        /// </summary>
        private SIMCONNECT_RECV_GROUND_INFO[] groundtiles = new SIMCONNECT_RECV_GROUND_INFO[(int)totalElevationBlocks];
        /// <summary>
        /// Per-function inhibit flags; entries 0..3 are toggled in MENU and shown as GLIDESLOPE,
        /// FLAPS, TFC DISPLAY and TAWS. Logic reads entry 1 for the flaps callout and entry 3 to
        /// silence speech and the forced switch to REL.
        /// </summary>
        private FUNCTION_MODE[] fmodes = new FUNCTION_MODE[32];
        /// <summary>
        /// When set, MainLoop re-reads the config file on its next one-second tick, and
        /// LoadSettings clears it again.
        /// </summary>
        public static bool ReloadSettings = false;

        /// <summary>
        /// Button areas in 512-pixel design coordinates; they are scaled by the current aspect
        /// before hit testing.
        /// </summary>
        private List<Rectangle> hotspots = new List<Rectangle>();

        /// <summary>
        /// Refreshes the nearby airport list every 15 s on a timer thread, separate from the render
        /// loop.
        /// </summary>
        System.Timers.Timer tmrDBUpdate;
        /// <summary>
        /// Last key pressed that did not trigger an action; Ctrl shortcuts test this value, and any
        /// key release clears it.
        /// </summary>
        SDL.SDL_Scancode ModKey = SDL.SDL_Scancode.SDL_SCANCODE_UNKNOWN;

        /// <summary>
        /// Minimum milliseconds between frames: 33 gives about 30 frames per second, and the TEST
        /// screen raises it to 200.
        /// </summary>
        float framedelay = 33;
        /// <summary>
        /// tmrFPS times the frame gate, tmrFCounter the one-second window for the FPS print and
        /// Logic, and swSpeak the gap between spoken callouts.
        /// </summary>
        private Stopwatch tmrFPS = new Stopwatch();
        private Stopwatch tmrFCounter = new Stopwatch();
        private Stopwatch swSpeak = new Stopwatch();
        /// <summary>
        /// Sends the alert strings built in Logic to the configured address and port.
        /// </summary>
        Networking.UDPPort udpport = new UDPPort(Properties.Settings.Default.AlertPort);

        /// <summary>
        /// Index of the hotspot whose press has been handled, or -1; presses are ignored until the
        /// mouse button is released and this is reset.
        /// </summary>
        private int lastpress = -1;
        /// <summary>
        /// Current window size in pixels, kept square by the resize handlers and used by
        /// DrawStringRel to place text.
        /// </summary>
        private SDL.SDL_Rect screensize = new SDL.SDL_Rect();
        private int Top, Left;
        /// <summary>
        /// Window size divided by 512; for a 768 px window both are 1.5, so a 50 px design element
        /// is drawn 75 px wide.
        /// </summary>
        private float xAspect = 1f;
        private float yAspect = 1f;
        private SDL.SDL_WindowFlags WindowFlags;
        private FLIGHT_STATUS fstatus;
        private WARNING_MSG warning_msg;
        /// <summary>
        /// Lines of the config file; line k holds the joystick string, such as "J0B3", that
        /// triggers button k.
        /// </summary>
        private string[] settings = new string[16];
        private struct Airport_Info
        {
            public string ICAO;
            public double lat;
            public double lon;
        }
        /// <summary>
        /// Replaced as a whole by the timer thread each time GetAirports finishes, and iterated by
        /// OverlayAirports on the render thread.
        /// </summary>
        private List<Airport_Info> airports = new List<Airport_Info>();
        navdata navDB = new navdata();
        private string AIRAC_Cycle = "";
        private string AIRAC_Start = "";
        private string AIRAC_End = "";

        /// <summary>
        /// Height above ground at the previous Logic run, used for the crossing and sink checks; -1
        /// until the first run.
        /// </summary>
        private double prevalt = -1;
        /// <summary>
        /// Set from the bearing sources once a second in Logic and used by DrawRoute to draw the
        /// map lines.
        /// </summary>
        private float bearing1 = 0;
        private float bearing2 = 0;
        /// <summary>
        /// Starts at -1, which matches no OnGround value, so the first Logic run always sets
        /// fstatus.
        /// </summary>
        private int prevOnGround = -1;
        /// <summary>
        /// Map zoom levels by zindex, paired by position with the range labels in zdisplays; zindex
        /// 0 gives zoom 14, shown as "1nm".
        /// </summary>
        private double[] zfactors = new double[] { 14, 13, 12, 11, 10, 9, 8 }; 
        private string[] zdisplays = new string[] { "1nm", "1.5nm", "2.5nm", "5nm", "10nm", "20nm", "40nm" };
        /// <summary>
        /// Last seen button bitmask for each of joysticks 0..15, so PollJoystick acts only when a
        /// mask changes.
        /// </summary>
        private int[] btns = new int[16];
        /// <summary>
        /// Sets running before MainLoop starts and initialises joystick input once for the life of
        /// the object.
        /// </summary>
        public TAWS_RMI()
        {
            running = true;
            Joystick.Initialize();
        }
        /// <summary>
        /// Runs on the finalizer thread, stopping the loop and releasing the composite surface and
        /// the bezel texture.
        /// </summary>
        ~TAWS_RMI()
        {
            running = false;
            DeInitializeDisplay();          
        }
        /// <summary>
        /// A Windows Forms timer, so its Tick runs only while the loop pumps messages through
        /// Application.DoEvents.
        /// </summary>
        private Timer tmrDEMO = new Timer();
        private int DEMOminutes = 0;
        /// <summary>
        /// Blocks the calling thread until running is false. Initialisation order matters:
        /// InitializeVars creates gmap and mapBMP, InitializeDisplay creates the window,
        /// InitializeSavedPosition needs that window, and RequestElevationGrid needs both gmap and
        /// mapBMP.
        /// </summary>
        public void MainLoop()
        {
            tmrDEMO.Interval = 60000;
            tmrDEMO.Tick += tmrDEMO_Tick;
            // When the license check fails, the demo timer starts and tmrDEMO_Tick later stops the
            // loop.
            if (!LicenseServer.StringCipher.VerifyLicense(Properties.Settings.Default.CompanyName, Properties.Settings.Default.ProductName))
            {
                tmrDEMO.Enabled = true;
                MessageBox.Show("Invalid License" + Environment.NewLine + "Product in DEMO mode. 10 minute Runtime", "LICENSE");
            }

            SCH.Show();
            
            // currF counts the frames drawn in the current one-second window, and avgF is their
            // rate.
            double currF = 0, avgF = 0;
            tmrFPS.Start();
            tmrFCounter.Start();
            InitializeVars();
            InitializeDisplay();
            InitializeSavedPosition();
            RequestElevationGrid();
            while (running)
            {
                PollMessages();
                // The frame gate: the loop spins through event polling until more than framedelay
                // ms have passed since the last restart.
                if (tmrFPS.ElapsedMilliseconds > framedelay)
                {
                    // With avionics power off the screen is blanked and only AIRCRAFT_DATA4 is
                    // requested; mode is reset to TEST, so the about screen appears first when
                    // power returns.
                    if (Global.GlobVars.AvionicsMasterSwitch == 0 || Global.GlobVars.ElectricalAvionicsBusVoltage == 0)
                    {
                        SCH.RequestData(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA4);
                        SDL.SDL_RenderClear(prenderer);
                        SDL.SDL_RenderPresent(prenderer);
                        mode = OpMode.TEST;
                    }
                    else
                    {
                        if (SimConnectHelper.SimConnectHelper.IsConnected)
                        {
                            // Recentres the map on the last known position before drawing; replies
                            // to the data requests arrive asynchronously, so this frame renders
                            // values from earlier replies.
                            SetMapPosition(gmap, Global.GlobVars.Latitude, Global.GlobVars.Longitude);
                            SCH.RequestData(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1);
                            SCH.RequestData(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2);
                            SCH.RequestData(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA4);
                            RenderToScreen();
                        }
                        else
                        {
                            RenderWaitingScreen();
                        }
                    }
                    // Restarting after rendering makes the real frame period the render time plus
                    // framedelay.
                    tmrFPS.Restart();
                    currF++;
                    // Joystick buttons are checked once per drawn frame, not on every loop pass.
                    PollJoystick();
                }
                // Once-a-second work: the topmost order, the FPS print, the warning logic and the
                // settings reload.
                if (tmrFCounter.ElapsedMilliseconds > 1000)
                {
                    // Topmost is re-asserted every second except while the configuration dialog is
                    // loaded.
                    if (!dlgST3400cfg.Loaded)
                    {
                        IntPtr hwind = SDL_Helper.SDL2_Helper.GethWnd(pwin);
                        SetWindowPos(hwind, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
                    }
                    // The divisor is whole seconds by integer division, for example 1034 ms gives
                    // 1, so avgF equals the frame count of that window.
                    avgF = currF / (tmrFCounter.ElapsedMilliseconds / 1000);
                    Console.WriteLine("FPS=" + avgF.ToString("##.#"));
                    tmrFCounter.Restart();
                    currF = 0;
                    // Logic runs once a second, so prevalt and the altitude comparisons span about
                    // one second.
                    Logic();
                    if (ReloadSettings) { LoadSettings(); }
                 }
                // The elevation grid is re-requested every four seconds; zoom changes also request
                // it at once through ProcessButton.
                if (tmrElevReq.ElapsedMilliseconds > 4000)
                {
                    RequestElevationGrid();
                    tmrElevReq.Restart();
                }

                // Pumps Windows Forms messages so the demo timer and the configuration dialog keep
                // working inside this custom loop.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Counts minutes of demo runtime; on the eleventh tick the count exceeds 10, so the
        /// airport timer and the main loop are stopped.
        /// </summary>
        private void tmrDEMO_Tick(object sender, EventArgs e)
        {
            DEMOminutes++;
            if (DEMOminutes > 10)
            {
                tmrDEMO.Enabled = false;
                MessageBox.Show("DEMO Time Limit Reached", "LICENSE");
                this.tmrDBUpdate.Enabled = false;
                running = false;
            }
        }

        private SDL.SDL_Event evt;
        /// <summary>
        /// Drains every pending SDL event before returning, so input never waits behind a frame.
        /// </summary>
        private void PollMessages()
        {
            while (SDL.SDL_PollEvent(out evt) > 0)
            {
                switch (evt.type)
                {
                    case SDL.SDL_EventType.SDL_MOUSEBUTTONUP:
                        // Releasing the mouse re-arms the hotspots.
                        lastpress = -1;
                        break;
                    case SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN:
                        Console.WriteLine(evt.button.x + "," + evt.button.y);
                        // A left press in the top 5 % of the window starts a window drag instead
                        // of a button press; on a 512 px window that is y below 25.6.
                        if ((evt.button.button == SDL.SDL_BUTTON_LEFT) && (evt.button.y < screensize.h * 0.05))
                        {
                            IntPtr handle = SDL_Helper.SDL2_Helper.GethWnd(pwin);
                            ReleaseCapture();
                            // ReleaseCapture followed by WM_NCLBUTTONDOWN with HTCAPTION hands the
                            // drag to Windows, which moves the window until the button is
                            // released.
                            SendMessage(handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
                        }
                        else
                        {
                            if (evt.button.button == SDL.SDL_BUTTON_LEFT)
                            {
                                CheckOnScreenButtonPress(evt.button.x, evt.button.y);
                            }
                        }
                        break;
                    case SDL.SDL_EventType.SDL_WINDOWEVENT:
                        switch (evt.window.windowEvent)
                        {
                            // On first show the window is made square using its width, and the
                            // aspects and screensize are set to match.
                            case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_SHOWN:
                                int swidth = 0, sheight = 0;
                                SDL.SDL_GetWindowSize(pwin, out swidth, out sheight);
                                SDL.SDL_SetWindowSize(pwin, swidth, swidth);
                                xAspect = swidth / 512f;
                                yAspect = swidth / 512f;
                                screensize.w = swidth;
                                screensize.h = swidth;
                                break;
                            // Every move is saved at once, so the position survives a crash or a
                            // forced exit.
                            case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_MOVED:
                                Left = evt.window.data1;
                                Top = evt.window.data2;
                                Properties.Settings.Default.ST3400pos = new Rectangle(evt.window.data1, evt.window.data2, screensize.w, screensize.h);
                                Properties.Settings.Default.Save();
                                break;
                            // Resizes are forced square from the new width, so the height the user
                            // dragged is discarded.
                            case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_RESIZED:
                                SDL.SDL_SetWindowSize(pwin, evt.window.data1, evt.window.data1);
                                xAspect = evt.window.data1 / 512f;
                                yAspect = evt.window.data1 / 512f;
                                screensize.w = evt.window.data1;
                                screensize.h = evt.window.data1;
                                Properties.Settings.Default.ST3400pos = new Rectangle(Left, Top, screensize.w, screensize.h);
                                Properties.Settings.Default.Save();
                                break;
                            case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_CLOSE:
                                running = false;
                                break;
                        }
                        break;
                    case SDL.SDL_EventType.SDL_KEYDOWN:
                        // Ctrl+J opens the configuration dialog at this window's top-left corner
                        // unless one is already loaded.
                        if (evt.key.keysym.scancode == SDL.SDL_Scancode.SDL_SCANCODE_J)
                        {
                            if ((ModKey == SDL.SDL_Scancode.SDL_SCANCODE_LCTRL) || ModKey == SDL.SDL_Scancode.SDL_SCANCODE_RCTRL)
                            {
                                if (dlgST3400cfg.Loaded)
                                    break;
                                int l = 0, t = 0;
                                SDL.SDL_GetWindowPosition(pwin, out l, out t);
                                dlgST3400cfg cfg = new dlgST3400cfg();
                                cfg.Show();
                                cfg.Left = l;
                                cfg.Top = t;
                                break;
                            }
                        }
                        // Ctrl+X ends the main loop.
                        if (evt.key.keysym.scancode == SDL.SDL_Scancode.SDL_SCANCODE_X)
                        {
                            if ((ModKey == SDL.SDL_Scancode.SDL_SCANCODE_LCTRL) || ModKey == SDL.SDL_Scancode.SDL_SCANCODE_RCTRL)
                            {
                                running = false;
                                break;
                            }
                        }
                        // Ctrl+B toggles the bezel overlay and stores the choice.
                        if (evt.key.keysym.scancode == SDL.SDL_Scancode.SDL_SCANCODE_B)
                        {
                            if ((ModKey == SDL.SDL_Scancode.SDL_SCANCODE_LCTRL) || ModKey == SDL.SDL_Scancode.SDL_SCANCODE_RCTRL)
                            {
                                showbezel = !showbezel;
                                Properties.Settings.Default.ST3400bezel = showbezel;
                                Properties.Settings.Default.Save();
                                break;
                            }
                        }
                        // Keypad plus grows the window by 5 px in each direction and saves the new
                        // size; keypad minus shrinks it, but never below 50 px.
                        if (evt.key.keysym.scancode == SDL.SDL_Scancode.SDL_SCANCODE_KP_PLUS)
                        {
                            int w = 0;
                            int h = 0;
                            SDL.SDL_GetRendererOutputSize(prenderer, out w, out h);
                            w += 5;
                            h += 5;
                            SDL.SDL_SetWindowSize(pwin, w, h);
                            xAspect = w / 512f;
                            yAspect = h / 512f;
                            screensize.w = w;
                            screensize.h = h;
                            Properties.Settings.Default.ST3400pos = new Rectangle(Left, Top, screensize.w, screensize.h);
                            Properties.Settings.Default.Save();
                        }
                        else
                            if (evt.key.keysym.scancode == SDL.SDL_Scancode.SDL_SCANCODE_KP_MINUS)
                            {
                                int w = 0;
                                int h = 0;
                                SDL.SDL_GetRendererOutputSize(prenderer, out w, out h);
                                w -= 5;
                                h -= 5;
                                if (w < 50)
                                    w = 50;
                                if (h < 50)
                                    h = 50;
                                SDL.SDL_SetWindowSize(pwin, w, h);
                                xAspect = w / 512f;
                                yAspect = h / 512f;
                                screensize.w = w;
                                screensize.h = h;
                                Properties.Settings.Default.ST3400pos = new Rectangle(Left, Top, screensize.w, screensize.h);
                                Properties.Settings.Default.Save();
                            }
                            else
                            {
                                // Any other key becomes the pending modifier. Releasing any key
                                // clears it, so after Ctrl+J the J release means Ctrl must be
                                // pressed again for another shortcut.
                                ModKey = evt.key.keysym.scancode;
                            }
                        break;
                    case SDL.SDL_EventType.SDL_KEYUP:
                        ModKey = SDL.SDL_Scancode.SDL_SCANCODE_UNKNOWN;
                        break;
                }
                // Pumps Forms messages between events so a long burst of events does not stall
                // dialogs.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Prepares everything that needs no window: settings, AIRAC text, the off-screen map,
        /// hotspots, flags, fonts, the airport timer and the ground-data subscription.
        /// </summary>
        private void InitializeVars()
        {
            LoadSettings();
            running = true;
            // Reads the rows at positions 2, 0 and 1 of the navigation database config table as
            // the cycle start, end and number.
            AIRAC_Start = "Cycle Start " + this.GetAIRAC_Cycle(2);
            AIRAC_End = "Cycle End " + this.GetAIRAC_Cycle(0);
            AIRAC_Cycle = "AIRAC Cycle " + this.GetAIRAC_Cycle(1);
            // Map tiles are fetched from the server and kept in the local cache.
            GMap.NET.Singleton<GMap.NET.GMaps>.Instance.Mode = GMap.NET.AccessMode.ServerAndCache;
            gmap = new GMapControl();
            gmap.MapProvider = GoogleTerrainMapProvider.Instance;
            gmap.MaxZoom = 18;
            gmap.MinZoom = 1;
            // The starting zoom comes from zindex, which defaults to 0 and so gives zoom 14.
            gmap.Zoom = zfactors[zindex];
            gmap.MarkersEnabled = false;
            gmap.PolygonsEnabled = false;
            gmap.ShowTileGridLines = false;
            gmap.NegativeMode = false;
            gmap.RoutesEnabled = false;
            gmap.Width = 512;
            gmap.Height = 512;
            gmap.ShowCenter = false;
            // Fixed starting coordinates, replaced on the first frame that has a simulator
            // connection.
            SetMapPosition(gmap, 61.168637, -149.993825);
            // Used in RenderMap only for its pixel format when cropping the magnified view.
            comp = new Bitmap(gmap.Width, gmap.Height);
            // Added in TAWS_Buttons order: TERR, TOPO, TFC, AUX, M, then RMI, BRG1, BRG2, then
            // VUE, UP, DOWN. A hotspot's index is the button it fires.
            hotspots.Add(Global.GlobVars.MakeRECT(12, 84, 22, 60));
            hotspots.Add(Global.GlobVars.MakeRECT(12, 156, 22, 60));
            hotspots.Add(Global.GlobVars.MakeRECT(12, 250, 22, 60));
            hotspots.Add(Global.GlobVars.MakeRECT(12, 325, 22, 60));
            hotspots.Add(Global.GlobVars.MakeRECT(40, 442, 30, 30));

            hotspots.Add(Global.GlobVars.MakeRECT(136, 480, 60, 22));
            hotspots.Add(Global.GlobVars.MakeRECT(246, 480, 60, 22));
            hotspots.Add(Global.GlobVars.MakeRECT(318, 480, 60, 22));

            hotspots.Add(Global.GlobVars.MakeRECT(480, 110, 22, 60));
            hotspots.Add(Global.GlobVars.MakeRECT(480, 226, 22, 60));
            hotspots.Add(Global.GlobVars.MakeRECT(480, 298, 22, 60));

            mapBMP = new Bitmap(512, 512);
            // Every inhibit flag starts in NORM, and groundtiles is recreated with all entries
            // null.
            fmodes = new FUNCTION_MODE[32];
            for (int i = 0; i < fmodes.Length; i++) { fmodes[i] = FUNCTION_MODE.NORM; }
            groundtiles = new SIMCONNECT_RECV_GROUND_INFO[(int)totalElevationBlocks];
            // Font paths are relative to the working directory; a missing file leaves the handle
            // zero.
            SDL_ttf.TTF_Init();
            font32 = SDL_ttf.TTF_OpenFont("Fonts/OpenSans-Bold.ttf", 32);
            font16 = SDL_ttf.TTF_OpenFont("Fonts/OpenSans-Bold.ttf", 16);
            font22 = SDL_ttf.TTF_OpenFont("Fonts/OpenSans-Bold.ttf", 22);
            fontAIRAC = SDL_ttf.TTF_OpenFont("Fonts/OpenSans-Bold.ttf", 22);
            screensize.x = 0;
            screensize.y = 0;

            // Elapsed runs on a thread-pool thread, so GetAirports and its database queries run
            // alongside rendering.
            tmrDBUpdate = new System.Timers.Timer();
            tmrDBUpdate.Interval = 15000;
            tmrDBUpdate.Elapsed += tmrDBUpdate_Elapsed;
            tmrDBUpdate.Enabled = true;
            // Ground replies are routed to groundtiles by request id.
            SCH.onGroundDataRecvd += SCH_onGroundDataRecvd;

            swSpeak.Start();
            tmrElevReq.Start();
        }
        /// <summary>
        /// Applies the saved position, size and bezel choice; it needs pwin, so it must run after
        /// InitializeDisplay.
        /// </summary>
        private void InitializeSavedPosition()
        {
            SDL.SDL_SetWindowPosition(pwin, Properties.Settings.Default.ST3400pos.X, Properties.Settings.Default.ST3400pos.Y);
            SDL.SDL_SetWindowSize(pwin, Properties.Settings.Default.ST3400pos.Width, Properties.Settings.Default.ST3400pos.Height);
            Left = Properties.Settings.Default.ST3400pos.X;
            Top = Properties.Settings.Default.ST3400pos.Y;
            screensize.w = Properties.Settings.Default.ST3400pos.Width;
            screensize.h = Properties.Settings.Default.ST3400pos.Height;
            // Aspects are derived from the saved size, even if that size is not square.
            xAspect = screensize.w / 512f;
            yAspect = screensize.h / 512f;
            showbezel = Properties.Settings.Default.ST3400bezel;
        }
        /// <summary>
        /// Creates the window and renderer and uploads every static image as a texture.
        /// </summary>
        private void InitializeDisplay()
        {
            // Initialize SDL.
            WindowFlags = SDL.SDL_WindowFlags.SDL_WINDOW_ALLOW_HIGHDPI
                                               | SDL.SDL_WindowFlags.SDL_WINDOW_OPENGL
                                               | SDL.SDL_WindowFlags.SDL_WINDOW_SHOWN
                                               | SDL.SDL_WindowFlags.SDL_WINDOW_BORDERLESS;
            SDL.SDL_Init(SDL.SDL_INIT_VIDEO);
            // Four-sample multisampling is requested before the window exists, because the
            // attribute only affects windows created afterwards.
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_MULTISAMPLESAMPLES, 4);
            // Created at the 512 design size; InitializeSavedPosition then moves and resizes it.
            SDL.SDL_CreateWindowAndRenderer(512, 512, WindowFlags, out pwin, out prenderer);
            SDL.SDL_SetWindowTitle(pwin, "SIX-TAWS");
            IntPtr icon = SDL.SDL_LoadBMP("images/TAWS-icon.bmp");
            SDL.SDL_SetWindowIcon(pwin, icon);
            #region bitmaps
            // A failure while loading any image is only logged, and textures not yet loaded keep a
            // zero handle.
            try
            {
                using (Bitmap bezel = new Bitmap("images/Bezel_SIX.png"))
                {
                    pbezel = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(bezel, prenderer);
                }
                using (Bitmap rose = new Bitmap("images/CompassHeading3.png"))
                {
                    prose = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(rose, prenderer);
                }
                using (Bitmap top = new Bitmap("images/pointer.png"))
                {
                    ptop = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(top, prenderer);
                }
                using (Bitmap brg1 = TAWS.Properties.Resources.BRG1_White)
                {
                    brg1_white = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(brg1, prenderer);
                }
                using (Bitmap brg1 = TAWS.Properties.Resources.BRG1_Magenta)
                {
                    brg1_magenta = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(brg1, prenderer);
                }
                using (Bitmap brg1 = TAWS.Properties.Resources.BRG1_Cyan)
                {
                    brg1_cyan = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(brg1, prenderer);
                }
                using (Bitmap brg1 = TAWS.Properties.Resources.BRG1_Green)
                {
                    brg1_green = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(brg1, prenderer);
                }
                using (Bitmap brg2 = TAWS.Properties.Resources.BRG2_White)
                {
                    brg2_white = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(brg2, prenderer);
                }
                using (Bitmap brg2 = TAWS.Properties.Resources.BRG2_Magenta)
                {
                    brg2_magenta = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(brg2, prenderer);
                }
                using (Bitmap brg2 = TAWS.Properties.Resources.BRG2_Cyan)
                {
                    brg2_cyan = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(brg2, prenderer);
                }
                using (Bitmap brg2 = TAWS.Properties.Resources.BRG2_Green)
                {
                    brg2_green = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(brg2, prenderer);
                }
                using (Bitmap planemark = new Bitmap("images/planemark.png"))
                {
                    marker = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(planemark, prenderer);
                }
                using (Bitmap pp = new Bitmap("images/PullUp.png"))
                {
                    pullup = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(pp, prenderer);
                }
                using (Bitmap pp = new Bitmap("images/Caution.png"))
                {
                    caution = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(pp, prenderer);
                }
                using (Bitmap b = TAWS.Properties.Resources.about)
                {
                    pabout = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(b, prenderer);
                }
                // Alpha blending on the rose and needle textures lets the layers under their
                // transparent parts show through.
                SDL.SDL_SetTextureBlendMode(prose, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
                SDL.SDL_SetTextureBlendMode(brg1_cyan, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
                SDL.SDL_SetTextureBlendMode(brg1_green, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
                SDL.SDL_SetTextureBlendMode(brg1_white, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
                SDL.SDL_SetTextureBlendMode(brg2_cyan, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
                SDL.SDL_SetTextureBlendMode(brg2_green, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
                SDL.SDL_SetTextureBlendMode(brg2_white, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
            } catch (System.Exception e) { Console.WriteLine("InitializeDisplay EXCEPTION! " + e.Message); }
            #endregion bitmaps
            // Default needle colours until the first RMI frame picks them from the sources.
            brg1_needle = brg1_green;
            brg2_needle = brg2_magenta;
            srcrect = new SDL.SDL_Rect();
            srcrect.x = 0;
            srcrect.y = 0;
            srcrect.w = 648;
            srcrect.h = 648;
            // A 512x512, 32-bit surface using the masks above, released in DeInitializeDisplay.
            pcomp = SDL.SDL_CreateRGBSurface(0, 512, 512, 32, rmask, gmask, bmask, amask);
        }
        private void DeInitializeDisplay()
        {
            SDL.SDL_FreeSurface(pcomp);
            SDL.SDL_DestroyTexture(pbezel);
        }
        /// <summary>
        /// Draws one frame: it normalises the heading, draws the current mode, then the mode label
        /// and the bezel and warning overlays, and presents the result.
        /// </summary>
        private void RenderToScreen()
        {
            SDL.SDL_Rect dstrect = new SDL.SDL_Rect();
            SDL_Helper.SDL2_Helper.GetRendererOutputSize(prenderer, ref dstrect);
            // Brings the heading into 0..360: -10 becomes 350, and 370 becomes 10 through the
            // modulo.
            double hdg = Global.GlobVars.Heading < 0d ? 360d + (Global.GlobVars.Heading) : Global.GlobVars.Heading;
            hdg = hdg % 360;

            SDL.SDL_SetRenderDrawBlendMode(prenderer, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
            // Reset on every frame, so leaving TEST (which sets 200) returns to about 30 frames
            // per second.
            framedelay = 33;
            switch (mode)
            {
                case OpMode.TOPO:
                    RenderMap(dstrect);
                    DrawStringRel(hdg.ToString("##0") + "°TRK", 0.5f, 0.04f, font22, 0xFFFFFFFF, true, true);
                    DrawStringRel(zdisplays[zindex], 0.78f, 0.04f, font22, 0xFFFFFFFF, true, true);
                    break;
                case OpMode.RMI:
                    brg1_needle = GetBRG1NeedleImg(BRG_Mode1);
                    brg2_needle = GetBRG2NeedleImg(BRG_Mode2);
                    hdgBRG1 = GetHeadingForBearingMode(BRG_Mode1);
                    hdgBRG2 = GetHeadingForBearingMode(BRG_Mode2);
                    // Moves each needle toward its target by 6° when more than 6° away, otherwise
                    // by 1°; from 80 toward 100 it shows 86, 92, 98, 99, 100.
                    if (hdgBRG1 > brg1_value)
                        brg1_value += DiffInc(hdgBRG1 - brg1_value);
                    if (hdgBRG1 < brg1_value)
                        brg1_value -= DiffInc(hdgBRG1 - brg1_value);

                    if (hdgBRG2 > brg2_value)
                        brg2_value += DiffInc(hdgBRG2 - brg2_value);
                    if (hdgBRG2 < brg2_value)
                        brg2_value -= DiffInc(hdgBRG2 - brg2_value);

                    // The RMI screen is cleared to black and then layered: needles, rose and top
                    // pointer, heading text, then the source labels.
                    SDL.SDL_SetRenderDrawColor(prenderer, 0x00, 0x00, 0x00, 0xFF);
                    SDL.SDL_RenderClear(prenderer);
                    DrawBRGNeedle(brg1_needle, brg1_value, dstrect);
                    DrawBRGNeedle(brg2_needle, brg2_value, dstrect);
                    RenderRose(dstrect);
                    DrawStringRel(hdg.ToString("000") + "°HDG", 0.5f, 0.04f, font22, 0xFFFFFFFF, true, true);
                    RenderBRG1Mode(BRG_Mode1);
                    RenderBRG2Mode(BRG_Mode2);
                    break;
                case OpMode.REL:
                    RenderRELMap(dstrect);
                    DrawStringRel(hdg.ToString("##0") + "°TRK", 0.5f, 0.04f, font22, 0xFFFFFFFF, true, true);
                    DrawStringRel(zdisplays[zindex], 0.78f, 0.04f, font22, 0xFFFFFFFF, true, true);
                    break;
                case OpMode.MENU:
                    DrawMENU(dstrect);
                    break;
                case OpMode.TEST:
                    framedelay = 200;
                    DrawTEST(dstrect);
                    break;
            }
            // The mode name is drawn on every screen, over whatever the branch drew.
            DrawStringRel(Enum.GetName(typeof(OpMode), mode), 0.16f, 0.04f, font32, 0xFFFFFFFF);
            // Drawn last, so the warning overlays and the bezel cover everything else.
            RenderBezel(dstrect);
            SDL.SDL_RenderPresent(prenderer);
        }
        /// <summary>
        /// Returns the needle step size for a difference in either direction: 6 when the gap is
        /// over 6°, else 1.
        /// </summary>
        private float DiffInc(float diff)
        {
            diff = Math.Abs(diff);
            if (diff > 6)
                return 6;
            else
                return 1;
        }
        /// <summary>
        /// Shown while the avionics are powered but the simulator is not connected.
        /// </summary>
        private void RenderWaitingScreen()
        {
            SDL.SDL_RenderClear(prenderer);
            DrawStringRel("WAITING FOR SIMULATOR", 0.5f, 0.45f, font32, 0xFFFFFF00, true, true);
            SDL.SDL_RenderPresent(prenderer);
        }
        /// <summary>
        /// Draws the aircraft symbol at 50x50 design size: centred horizontally, at design y 256 in
        /// the normal view or y 375 in the magnified view. At aspect 1.5 the normal view puts it at
        /// (346, 384).
        /// </summary>
        private void RenderMarker()
        {
            SDL.SDL_Rect d = new SDL.SDL_Rect();
            if (viewmode == 0)
            {
                d.x = 231;
                d.y = 256;
                d.w = 50;
                d.h = 50;
            }
            else
            {
                d.x = 231;
                d.y = 375;
                d.w = 50;
                d.h = 50;
            }
            d.x = (int)(d.x * xAspect);
            d.y = (int)(d.y * yAspect);
            d.w = (int)(d.w * xAspect);
            d.h = (int)(d.h * yAspect);
            SDL.SDL_RenderCopy(prenderer, marker, IntPtr.Zero, ref d);
        }
        /// <summary>
        /// The caution and pull-up images cover the whole window, and the bezel is drawn over them
        /// when enabled.
        /// </summary>
        private void RenderBezel(SDL.SDL_Rect dstrect)
        {
            if (warning_msg == WARNING_MSG.CAUTION_TERRAIN)
            {
                SDL.SDL_RenderCopy(prenderer, caution, ref srcrect, ref dstrect);
            }

            if (warning_msg == WARNING_MSG.PULL_UP)
            {
                SDL.SDL_RenderCopy(prenderer, pullup, ref srcrect, ref dstrect);
            }

            if (showbezel)
            {
                SDL.SDL_RenderCopy(prenderer, pbezel, ref srcrect, ref dstrect);
            }
        }
        /// <summary>
        /// Renders the heading-up map into mapBMP, adds the bearing lines, a dashed range ring and
        /// the airports, then uploads it as a temporary texture.
        /// </summary>
        private void RenderMap(SDL.SDL_Rect dstrect)
        {
            Rectangle r = new Rectangle(0, 0, gmap.Width, gmap.Height);
            Graphics g = Graphics.FromImage(mapBMP);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // Setting the bearing to the heading rotates the map so the aircraft's track points
            // up.
            gmap.Bearing = (float)Global.GlobVars.Heading;
            gmap.DrawToBitmap(mapBMP, r);
            DrawRoute(g);
            
            // The ring is inset 70 px on every side, so it is 372 px across; it is drawn black and
            // then white one pixel inside to give an outlined dash.
            Rectangle mapRect = new Rectangle();
            mapRect.X = 70;
            mapRect.Y = 70;
            mapRect.Width = gmap.Width - 140;
            mapRect.Height= gmap.Height - 140;
            Pen p = new Pen(Brushes.White, 2f);
            Pen p2 = new Pen(Brushes.Black, 2f);
            p.DashPattern = new float[] { 4, 2, 4, 2 };
            p2.DashPattern = new float[] { 4, 2, 4, 2 };
            g.DrawEllipse(p2, mapRect);
            mapRect.X += 1;
            mapRect.Y += 1;
            mapRect.Width -= 2;
            mapRect.Height -= 2;
            g.DrawEllipse(p, mapRect);
            OverlayAirports(g, false);

            if (viewmode > 0)
            {
                // Magnified view: a 300x300 crop starting at x 106, which centres it since (512 -
                // 300) / 2 = 106, taken from the top and stretched back to 512. This enlarges it
                // about 1.7 times.
                Bitmap mapThumb = mapBMP.Clone(new Rectangle(106, 0, 300, 300),  comp.PixelFormat);
                g.DrawImage(mapThumb, new Rectangle(0, 0, mapBMP.Width, mapBMP.Height));
                mapThumb.Dispose();
            }
                // A new texture is made from the bitmap every frame and destroyed right after the
                // copy.
                IntPtr ptr = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(mapBMP, prenderer);
                SDL.SDL_RenderCopy(prenderer, ptr,  ref  srcrect, ref dstrect);
                SDL.SDL_DestroyTexture(ptr);
            p.Dispose(); p2.Dispose(); g.Dispose();

            RenderMarker();
        }
        /// <summary>
        /// Draws the elevation grid north-up, then rotates the whole image by minus the heading so
        /// terrain appears heading-up, and adds the route and ring afterwards.
        /// </summary>
        private void RenderRELMap(SDL.SDL_Rect dstrect)
        {
            Rectangle r = new Rectangle(0, 0, gmap.Width, gmap.Height);
            Graphics g = Graphics.FromImage(mapBMP);
            // A zero bearing keeps the control's pixel-to-lat/lon mapping north-up, matching how
            // the grid tiles were requested.
            gmap.Bearing = 0f;
            gmap.DrawToBitmap(mapBMP, r);
            // The map image is wiped right after being drawn, so only the elevation cells and the
            // airports remain.
            g.Clear(Color.Black);
            DrawElevationGrid(g);
            // Passing true rotates each label by the heading, which cancels the later image
            // rotation so the labels read upright.
            OverlayAirports(g, true);

            using (Bitmap rotated = Global.GlobVars.RotateImage(mapBMP, (float)(-Global.GlobVars.Heading)))
            {
                Graphics rg = Graphics.FromImage(rotated);
                rg.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // Lines are drawn on the already rotated image, because DrawRoute subtracts the
                // heading itself.
                DrawRoute(rg);
                Rectangle mapRect = new Rectangle();
                mapRect.X = 70;
                mapRect.Y = 70;
                mapRect.Width = gmap.Width - 140;
                mapRect.Height = gmap.Height - 140;
                Pen p = new Pen(Brushes.White, 2f);
                Pen p2 = new Pen(Brushes.Black, 2f);
                p.DashPattern = new float[] { 4, 2, 4, 2 };
                p2.DashPattern = new float[] { 4, 2, 4, 2 };
                rg.DrawEllipse(p2, mapRect);
                mapRect.X += 1;
                mapRect.Y += 1;
                mapRect.Width -= 2;
                mapRect.Height -= 2;
                rg.DrawEllipse(p, mapRect);

                if (viewmode > 0)
                {
                    Bitmap mapThumb = rotated.Clone(new Rectangle(106, 0, 300, 300), rotated.PixelFormat);
                    rg.DrawImage(mapThumb, new Rectangle(0, 0, mapBMP.Width, mapBMP.Height));
                    mapThumb.Dispose();
                }

                IntPtr ptr = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(rotated, prenderer);
                SDL.SDL_SetRenderDrawColor(prenderer, 0x00, 0x00, 0x00, 0xFF);
                SDL.SDL_RenderClear(prenderer);
                SDL.SDL_RenderCopy(prenderer, ptr, ref srcrect, ref dstrect);
                SDL.SDL_DestroyTexture(ptr);
                p.Dispose(); p2.Dispose(); rg.Dispose(); g.Dispose();

                RenderMarker();
            }
        }
        /// <summary>
        /// Draws each enabled bearing as a 256 px line from the centre. The angle is bearing minus
        /// heading minus 90 degrees, turning a compass angle (0 up, clockwise) into screen radians
        /// (0 right, y down). With heading 0, bearing 90 ends at (512, 256) and bearing 0 at (256,
        /// 0).
        /// </summary>
        private void DrawRoute(Graphics g)
        {
            Point p1, p2;
            double ptx = 0;
            double pty = 0;
            double orient = -Global.GlobVars.Heading-90;
            double b1 = Global.GlobVars.DegToRad(bearing1+orient); 
            double b2 = Global.GlobVars.DegToRad(bearing2+orient);

            if (ShowBRG1)
            {
                p1 = new Point(256, 256);
                ptx = 256 + 256 * Math.Cos(b1);
                pty = 256 + 256 * Math.Sin(b1);
                p2 = new Point((int)ptx, (int)pty);
                Pen mypen = new Pen(GetBrush(BRG_Mode1), 5);
                g.DrawLine(mypen, p1, p2);
                mypen.Dispose();
            }

            if (ShowBRG2)
            {
                p1 = new Point(256, 256);
                ptx = 256 + 256 * Math.Cos(b2);
                pty = 256 + 256 * Math.Sin(b2);
                p2 = new Point((int)ptx, (int)pty);
                Pen mypen = new Pen(GetBrush(BRG_Mode2), 5);
                g.DrawLine(mypen, p1, p2);
                mypen.Dispose();
            }

        }
        /// <summary>
        /// Line colours follow the needle textures: magenta for ADF, green for either VOR, cyan for
        /// GPS.
        /// </summary>
        private Brush GetBrush(BRG_Mode mode)
        {
            switch (mode)
            {
                case BRG_Mode.ADF:
                    return Brushes.Magenta;
                case BRG_Mode.VOR1:
                case BRG_Mode.VOR2:
                    return Brushes.LightGreen;
                case BRG_Mode.GPS:
                    return Brushes.LightCyan;
                default:
                    return Brushes.White;
            }
        }
        /// <summary>
        /// Draws the small top pointer at 15 % of the height, then the rose turned by minus the
        /// heading about the window centre.
        /// </summary>
        private void RenderRose(SDL.SDL_Rect dstrect)
        {
            SDL.SDL_Point center = new SDL.SDL_Point();
            center.x = dstrect.w / 2;
            center.y = dstrect.h / 2;

            SDL.SDL_Rect d2 = new SDL.SDL_Rect();
            d2.x = dstrect.w / 2 - (int)(12f * xAspect);
            d2.y = (int)(dstrect.h * 0.15f);
            d2.w = (int)(24f * xAspect);
            d2.h = (int)(24f * yAspect);
            SDL.SDL_RenderCopy(prenderer, ptop, IntPtr.Zero, ref d2);
            SDL.SDL_RenderCopyEx(prenderer, prose, ref srcrect, ref dstrect, -Global.GlobVars.Heading, ref center, SDL.SDL_RendererFlip.SDL_FLIP_NONE);
        }
        private void RenderCompass(Bitmap bm)
        {
        }
        /// <summary>
        /// The needle angle is the bearing minus the heading truncated to whole degrees, measured
        /// against the rose, which turns by minus the heading. A bearing of 90 with heading 30
        /// draws the needle 60° clockwise from the top.
        /// </summary>
        private void DrawBRGNeedle(IntPtr pneedle, float bearing, SDL.SDL_Rect dstrect)
        {
            float brg = bearing < 0f ? 360f + bearing : bearing;
            brg = brg - (int)Global.GlobVars.Heading;
            SDL.SDL_Point center = new SDL.SDL_Point();
            center.x = dstrect.w / 2;
            center.y = dstrect.h / 2;
            SDL.SDL_RenderCopyEx(prenderer, pneedle, ref srcrect, ref dstrect, brg, ref center, SDL.SDL_RendererFlip.SDL_FLIP_NONE);
        }
        /// <summary>
        /// Colours in 0xAARRGGBB form for MakeCLR, with both VOR sources sharing green.
        /// </summary>
        private uint GetBearingColor(BRG_Mode m)
        {
            switch (m)
            {
                case BRG_Mode.ADF:
                    return 0xFFFF00FF;
                case BRG_Mode.GPS:
                    return 0xFF00FFFF;
                case BRG_Mode.VOR1:
                    return 0xFF00FF00;
                case BRG_Mode.VOR2:
                    return 0xFF00FF00;
                default:
                    return 0xFFFFFFFF;
            }
        }
        /// <summary>
        /// Prints the source name and its bearing under the left side of the dial, with negative
        /// bearings wrapped by adding 360.
        /// </summary>
        private void RenderBRG1Mode(BRG_Mode m)
        {
            uint clr = GetBearingColor(m);
            float bearing = GetHeadingForBearingMode(m);
            float shown = bearing < 0f ? 360f + bearing : bearing;

            string mode = Enum.GetName(typeof(BRG_Mode), m);
            string brg = shown.ToString("#0") + "°";
            DrawStringRel(mode, 0.29f, 0.82f, font22, clr, true, false);
            DrawStringRel(brg, 0.31f, 0.86f, font32, clr, true, false);
        }
        /// <summary>
        /// Same as RenderBRG1Mode, but placed under the right side of the dial.
        /// </summary>
        private void RenderBRG2Mode(BRG_Mode m)
        {
            uint clr = GetBearingColor(m);
            float bearing = GetHeadingForBearingMode(m);
            float shown = bearing < 0f ? 360f + bearing : bearing;

            string mode = Enum.GetName(typeof(BRG_Mode), m);
            string brg = shown.ToString("#0") + "°";
            DrawStringRel(mode, 0.74f, 0.82f, font22, clr, true, false);
            DrawStringRel(brg, 0.74f, 0.86f, font32, clr, true, false);
        }
        /// <summary>
        /// Maps a source to the matching bearing value last received in GlobVars, or 0 for an
        /// unknown source.
        /// </summary>
        private float GetHeadingForBearingMode(BRG_Mode m)
        {
            switch (m)
            {
                case BRG_Mode.ADF:
                    return (float)Global.GlobVars.ADF1_Bearing;
                case BRG_Mode.VOR1:
                    return (float)Global.GlobVars.VOR1_Bearing;
                case BRG_Mode.VOR2:
                    return (float)Global.GlobVars.VOR2_Bearing;
                case BRG_Mode.GPS:
                    return (float)Global.GlobVars.GPS_Bearing;
                default:
                    return 0f;
            }
        }
        /// <summary>
        /// Texture for needle 1 in the source's colour; an unknown source gives a zero handle, so
        /// nothing is drawn.
        /// </summary>
        private IntPtr GetBRG1NeedleImg(BRG_Mode m)
        {
            switch (m)
            {
                case BRG_Mode.ADF:
                    return brg1_magenta;
                case BRG_Mode.VOR1:
                case BRG_Mode.VOR2:
                    return brg1_green;
                case BRG_Mode.GPS:
                    return brg1_cyan;
                default:
                    return IntPtr.Zero;
            }
        }
        private IntPtr GetBRG2NeedleImg(BRG_Mode m)
        {
            switch (m)
            {
                case BRG_Mode.ADF:
                    return brg2_magenta;
                case BRG_Mode.VOR1:
                case BRG_Mode.VOR2:
                    return brg2_green;
                case BRG_Mode.GPS:
                    return brg2_cyan;
                default:
                    return IntPtr.Zero;
            }
        }
        /// <summary>
        /// Does nothing when given no control, so callers may run before gmap exists.
        /// </summary>
        public void SetMapPosition(GMapControl gm, double lat, double lng)
        {
            if (gm != null)
                gm.Position = new GMap.NET.PointLatLng(lat, lng);
        }
        /// <summary>
        /// Clears the reload flag first; a missing file leaves the previous settings lines in
        /// place, and read errors are reported in a message box.
        /// </summary>
        private void LoadSettings()
        {
            ReloadSettings = false;
            try
            {
                if (File.Exists(Application.CommonAppDataPath + "\\TAWS.cfg"))
                {
                    settings = File.ReadAllLines(Application.CommonAppDataPath + "\\TAWS.cfg", Encoding.Default);
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error Reading Configuration :: " + e.Message);
            }
        }
        /// <summary>
        /// Saves the window rectangle, the bezel choice and the raw SDL window flags in one
        /// settings save.
        /// </summary>
        private void SavePosition()
        {
            int x, y, width, height;
            x = 0; y = 0; width = 0; height = 0;
            SDL.SDL_GetWindowPosition(pwin, out x, out y);
            SDL.SDL_GetWindowSize(pwin, out width, out height);
            Rectangle o = new Rectangle(x, y, width, height);
            Properties.Settings.Default.ST3400pos = o;
            Properties.Settings.Default.ST3400bezel = showbezel;
            Properties.Settings.Default.ST3400winflags = SDL.SDL_GetWindowFlags(pwin);
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Restores the saved rectangle and sets the window border from one bit of the saved flags.
        /// </summary>
        private void LoadPosition()
        {
            Rectangle r = Properties.Settings.Default.ST3400pos;
            SDL.SDL_SetWindowPosition(pwin, r.X, r.Y);
            SDL.SDL_SetWindowSize(pwin, r.Width, r.Height);
            SDL.SDL_bool bordered = (Properties.Settings.Default.ST3400winflags & 0x00000010) > 0 ? SDL.SDL_bool.SDL_TRUE : SDL.SDL_bool.SDL_FALSE;
            SDL.SDL_SetWindowBordered(pwin, bordered);
        }
        /// <summary>
        /// Outlines every hotspot at its scaled position in white.
        /// </summary>
        private void HighlightHotspots(IntPtr prend)
        {
            SDL.SDL_SetRenderDrawColor(prend, 0xFF, 0xFF, 0xFF, 0xFF);
            foreach (Rectangle r in hotspots)
            {
                SDL.SDL_Rect rc = SDL_Helper.SDL2_Helper.SDLRect(Global.GlobVars.ScaleRECT(r, xAspect, yAspect));
                SDL.SDL_RenderDrawRect(prend, ref rc);
            }
        }
        /// <summary>
        /// The first hotspot containing the point wins, and its list index is cast to the button;
        /// with lastpress already set, the press is ignored.
        /// </summary>
        private void CheckOnScreenButtonPress(int x, int y)
        {
            for (int k = 0; k < hotspots.Count; k++)
            {
                if (Global.GlobVars.ScaleRECT(hotspots[k], xAspect, yAspect).Contains(new Point(x, y)))
                {
                    if (lastpress == -1)
                    {
                        ProcessButton((TAWS_Buttons)k);
                        lastpress = k;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Applies one button press; the same button often does different things in MENU, RMI and
        /// the map screens.
        /// </summary>
        private void ProcessButton(TAWS_Buttons btn)
        {
            Console.WriteLine(Enum.GetName(typeof(TAWS_Buttons), btn));
            switch (btn)
            {
                case TAWS_Buttons.RMI:
                    // RMI does nothing while the menu is open.
                    if (mode == OpMode.MENU) break;
                    mode = OpMode.RMI;
                    break;
                case TAWS_Buttons.TERR:
                    if (mode == OpMode.MENU)
                    {
                        // In MENU, TERR, TOPO, TFC and AUX toggle inhibit flags 0 to 3; outside
                        // it, TERR opens REL and TOPO opens TOPO, while TFC and AUX have no
                        // effect.
                        fmodes[0] = fmodes[0] == FUNCTION_MODE.NORM ? FUNCTION_MODE.INH : FUNCTION_MODE.NORM;
                    }
                    else
                        mode = OpMode.REL;
                    break;
                case TAWS_Buttons.TOPO:
                    if (mode == OpMode.MENU)
                    {
                        fmodes[1] = fmodes[1] == FUNCTION_MODE.NORM ? FUNCTION_MODE.INH : FUNCTION_MODE.NORM;
                    }
                    else
                        mode = OpMode.TOPO;
                    break;
                case TAWS_Buttons.TFC:
                    if (mode == OpMode.MENU)
                    {
                        fmodes[2] = fmodes[2] == FUNCTION_MODE.NORM ? FUNCTION_MODE.INH : FUNCTION_MODE.NORM;
                    }
                    break;
                case TAWS_Buttons.AUX:
                    if (mode == OpMode.MENU)
                    {
                        fmodes[3] = fmodes[3] == FUNCTION_MODE.NORM ? FUNCTION_MODE.INH : FUNCTION_MODE.NORM;
                    }
                    break;
                case TAWS_Buttons.UP:
                    // The zoom is clamped to the table range, and the grid is re-requested because
                    // the pixel-to-lat/lon mapping has changed.
                    zindex++;
                    if (zindex > zfactors.Length - 1)
                        zindex = zfactors.Length - 1;
                    gmap.Zoom = zfactors[zindex];
                    RequestElevationGrid();
                    break;
                case TAWS_Buttons.DOWN:
                    zindex--;
                    if (zindex < 0)
                        zindex = 0;
                    gmap.Zoom = zfactors[zindex];
                    RequestElevationGrid();
                    break;
                case TAWS_Buttons.BRG1:
                    if (mode == OpMode.RMI)
                    {
                        // In RMI, BRG1 cycles the source ADF, VOR1, VOR2, GPS and back to ADF;
                        // elsewhere it toggles the map line.
                        BRG_Mode1++;
                        if ((int)BRG_Mode1 > (int)BRG_Mode.LAST)
                            BRG_Mode1 = BRG_Mode.ADF;
                    }
                    else
                        ShowBRG1 = !ShowBRG1;
                    break;
                case TAWS_Buttons.BRG2:
                    if (mode == OpMode.RMI)
                    {
                        BRG_Mode2++;
                        if ((int)BRG_Mode2 > (int)BRG_Mode.LAST)
                            BRG_Mode2 = BRG_Mode.ADF;
                    }
                    else
                    {
                        // In MENU, BRG2 opens the TEST screen instead of toggling its line.
                        if (mode == OpMode.MENU) { mode = OpMode.TEST; break; }
                        ShowBRG2 = !ShowBRG2;
                    }
                    break;
                case TAWS_Buttons.VUE:
                    // XOR with 1 flips between 0 and 1.
                    viewmode = viewmode ^ 1;
                    break;
                case TAWS_Buttons.M:
                    // M enters MENU while remembering the current screen, and a second press
                    // returns to it.
                    if (mode == OpMode.MENU) { mode = prevmode; break; }
                    else
                    {
                        prevmode = mode;
                        mode = OpMode.MENU;
                    }
                    break;
            }
        }
        /// <summary>
        /// Builds an SDL colour from a packed value; 0xFFFFFF00 gives alpha 255, red 255, green
        /// 255, blue 0.
        /// </summary>
        private SDL.SDL_Color MakeCLR(uint color)
        {
            SDL.SDL_Color c = new SDL.SDL_Color();
            // Unpacks a 0xAARRGGBB value.
            c.a = (byte)((color >> 24) & 0xFF);
            c.r = (byte)((color >> 16) & 0xFF);
            c.g = (byte)((color >> 8) & 0xFF);
            c.b = (byte)((color >> 0) & 0xFF);
            return c;
        }
        /// <summary>
        /// Places text at a fraction of the window size, so 0.5 on a 768 px window is x 384; with
        /// centred set, half the scaled width is subtracted. A surface and texture are created and
        /// freed on every call.
        /// </summary>
        private void DrawStringRel(string text, float xrel, float yrel, IntPtr pfont, uint clrARGB, bool centered = false, bool background = true)
        {
            SDL.SDL_Color clr = MakeCLR(clrARGB);
            SDL.SDL_Rect rDst = new SDL.SDL_Rect();
            rDst.x = (int)(screensize.w * xrel);
            rDst.y = (int)(screensize.h * yrel);
            // A terminating NUL is appended before the text is handed to the UTF-16 renderer.
            text += "\0";
            IntPtr psur = SDL_ttf.TTF_RenderUNICODE_Blended(pfont, text, clr);
            IntPtr ptext = SDL.SDL_CreateTextureFromSurface(prenderer, psur);
            SDL.SDL_Surface s = SDL_Helper.SDL2_Helper.GetSurface(psur);
            // The rendered glyph size is scaled by the aspect, so text grows with the window like
            // the other elements.
            rDst.w = (int)(s.w * xAspect);
            rDst.h = (int)(s.h * yAspect);
            if (centered)
                rDst.x = rDst.x - rDst.w / 2;
            if (background)
            {
                SDL.SDL_SetRenderDrawColor(prenderer, 0, 0, 0, 0xFF);
                SDL.SDL_RenderFillRect(prenderer, ref rDst);
            }
            SDL.SDL_RenderCopy(prenderer, ptext, IntPtr.Zero, ref rDst);
            SDL.SDL_FreeSurface(psur);
            SDL.SDL_DestroyTexture(ptext);
        }
        /// <summary>
        /// Collects airports inside a box of ±65000 LatitudeOffset/LongitudeOffset units around the
        /// aircraft, keeping only those with at least one runway longer than 2499. Each airport
        /// costs one extra runway query.
        /// </summary>
        private List<Airport_Info> GetAirports()
        {
            List<Airport_Info> nearby = new List<Airport_Info>();
            double minlat = Global.GlobVars.LatitudeOffset(Global.GlobVars.Latitude, -65000);
            double maxlat = Global.GlobVars.LatitudeOffset(Global.GlobVars.Latitude, 65000);
            double minlon = Global.GlobVars.LongitudeOffset(Global.GlobVars.Longitude, Global.GlobVars.Latitude, -65000);
            double maxlon = Global.GlobVars.LongitudeOffset(Global.GlobVars.Longitude, Global.GlobVars.Latitude, 65000);

            string sql = "Select ID, ICAO, Latitude, Longtitude From Airports " +
                "Where Latitude Between %minLat And %maxLat And Longtitude Between %minLon And %maxLon";
            // Invariant culture keeps a dot as the decimal separator in the SQL whatever the
            // system locale.
            sql = sql.Replace("%minLat", minlat.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("%maxLat", maxlat.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("%minLon", minlon.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("%maxLon", maxlon.ToString(CultureInfo.InvariantCulture));
            OdbcDataReader dr = navDB.ExecuteReader(sql);
            while (dr.Read())
            {
                Airport_Info ai;
                ai.ICAO = dr["ICAO"].ToString();
                ai.lat = Convert.ToDouble(dr["Latitude"].ToString());
                ai.lon = Convert.ToDouble(dr["Longtitude"].ToString());
                int id = Convert.ToInt32(dr["ID"]);
                sql = "Select AirportID, Length From Runways Where AirportID = " + id.ToString(CultureInfo.InvariantCulture) + " And Length > 2499";
                OdbcDataReader dr2 = navDB.ExecuteReader(sql);
                if (dr2.HasRows)
                    nearby.Add(ai);
                dr2.Close();
            }
            dr.Close();
            return nearby;
        }
        /// <summary>
        /// Runs on the timer thread and swaps in a whole new list rather than changing the old one.
        /// </summary>
        private void tmrDBUpdate_Elapsed(object sender, ElapsedEventArgs e)
        {
            airports = GetAirports();
        }
        /// <summary>
        /// Projects each airport to map pixels using gmap's current view, draws a dot with a
        /// one-pixel black shadow down and right, and writes the ICAO code at the dot, rotated by
        /// hdgOffset.
        /// </summary>
        private void OverlayAirports(Graphics g, bool OffsetHdg)
        {
            int fontsize = viewmode == 0 ? 14 : 10;
            Font afont = new Font("Arial", fontsize, FontStyle.Bold);

            Rectangle dot;
            float hdgOffset = 0;
            if (OffsetHdg) hdgOffset = (float)Global.GlobVars.Heading;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            foreach (Airport_Info airport in airports)
            {
                PointLatLng geopoint = new PointLatLng(airport.lat, airport.lon);
                GMap.NET.GPoint point = gmap.FromLatLngToLocal(geopoint);
                dot = new Rectangle();
                dot.X = (int)point.X - 3;
                dot.Y = (int)point.Y - 3;
                dot.Width = 8;
                dot.Height = 8;
                g.FillEllipse(Brushes.Black, dot);
                dot.X = (int)point.X - 4;
                dot.Y = (int)point.Y - 4;
                g.FillEllipse(Brushes.Cyan, dot);
                // The transform moves the origin to the dot so the rotation turns the label about
                // the airport, and ResetTransform stops it carrying over to the next one.
                g.TranslateTransform((float)(point.X), (float)point.Y);
                g.RotateTransform(hdgOffset);
                if (mode == OpMode.TOPO)
                    g.DrawString(airport.ICAO, afont, Brushes.Magenta, 1, 0);
                else
                    g.DrawString(airport.ICAO, afont, Brushes.Cyan, 0, 1);
                g.ResetTransform();
            }
            afont.Dispose();
        }
        /// <summary>
        /// Rotates a point about the aircraft position by minus the given angle, treating latitude
        /// and longitude as flat x and y offsets.
        /// </summary>
        private PointLatLng RotateLatLon(PointLatLng pt, double ang)
        {
            ang = -Global.GlobVars.DegToRad(ang);
            double cos = Math.Cos(ang);
            double sin = Math.Sin(ang);
            double newX = Global.GlobVars.Latitude + (cos * (pt.Lat - Global.GlobVars.Latitude) - sin * (pt.Lng - Global.GlobVars.Longitude));
            double newY = Global.GlobVars.Longitude + (sin * (pt.Lat - Global.GlobVars.Latitude) + cos * (pt.Lng - Global.GlobVars.Longitude));
            PointLatLng point = new PointLatLng(newX, newY);
            return point;
        }

        /// <summary>
        /// The request id is the tile index used in RequestElevationGrid, so each reply lands in
        /// its own grid slot.
        /// </summary>
        private void SCH_onGroundDataRecvd(SimConnect sender, SIMCONNECT_RECV_GROUND_INFO data)
        {
            groundtiles[data.dwRequestID] = data;
        }
        /// <summary>
        /// Requests 64 ground blocks covering mapBMP in 64 px squares, left to right and top to
        /// bottom, from 0 to 14000 in height, then one proximity block around the aircraft. Request
        /// id 9 covers pixels (64, 64) to (128, 128).
        /// </summary>
        private void RequestElevationGrid()
        {
            if (SCH == null) return;
            int bd = (int)(mapBMP.Width / totalElevationBPR);
            int sy = 0;
            int sx = 0;
            int blocks = (int)totalElevationBlocks;
            if (gmap == null) return;
                gmap.Bearing = 0f;
                // Width and Height here hold the tile's far corner (sx + bd, sy + bd), which is
                // converted as the second corner.
                Rectangle tile;
                for (int defID = 0; defID < blocks; defID++)
                {
                    tile = new Rectangle();
                    tile.X = sx;
                    tile.Y = sy;
                    tile.Width = sx + bd;
                    tile.Height = sy + bd;
                    PointLatLng coord1 = gmap.FromLocalToLatLng(tile.X, tile.Y);
                    PointLatLng coord2 = gmap.FromLocalToLatLng(tile.Width, tile.Height);
                    SCH.RequestGroundInfo((SimConnectEnums.DEFINITIONS)defID, coord1.Lat, coord1.Lng, 0, coord2.Lat, coord2.Lng, 14000);
                    Application.DoEvents();
                    sx += bd;                    
                    // After the tile at x 448 the next x is 512, which exceeds 448, so the walk
                    // moves down one row and back to x 0.
                    if (sx > mapBMP.Width - bd)
                    {
                        sy += bd;
                        sx = 0;
                    }
                }
                // The proximity box comes from the bounds CheckFlightPath last stored in GlobVars.
                SCH.RequestGroundInfo(SimConnectEnums.DEFINITIONS.GROUND_PROX, Global.GlobVars.Logic_lat1, Global.GlobVars.Logic_lon1, 0,
                    Global.GlobVars.Logic_lat2, Global.GlobVars.Logic_lon2, 14000);
            
        }
        /// <summary>
        /// Walks the 64 slots in row-major order; rows counts rows begun, so slot 9 gives column 1
        /// and rows 2, meaning row 1.
        /// </summary>
        private void DrawElevationGrid(Graphics g)
        {
            int tx = 0;
            int rows = 0;
            int blocks = (int)totalElevationBlocks;
            int bpr = (int)totalElevationBPR;
            for (int j = 0; j < blocks; j++)
            {
                // Tiles are stored row-major, eight per row; rows counts the rows started so
                // far, so it is incremented when a new row starts and the row index is rows - 1.
                tx = j % bpr;
                if (tx == 0)
                    rows++;
                if (groundtiles[j] != null)
                    DrawElevationTile(g, tx, rows - 1, groundtiles[j]);
            }
        }
        /// <summary>
        /// Paints one tile's 10x10 samples as 6.4 px cells, with the tile offset by 64 px per grid
        /// step. newY starts at -1 and increases at k = 0, 10, 20 ..., so sample 23 lands at column
        /// 3, row 2.
        /// </summary>
        private void DrawElevationTile(Graphics g, int x, int y, SIMCONNECT_RECV_GROUND_INFO groundinfo)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
            SIMCONNECT_DATA_GROUND_INFO elevationInfo;
            RectangleF elevationRect = new RectangleF();
            float newX = 0;
            float newY = -1;
            float imageSize = mapBMP.Width;
            float cellS = imageSize / totalElevationCols;
            x *= (int)(imageSize / totalElevationBPR);
            y *= (int)(imageSize / totalElevationBPR);

            int tileCols = 10;
            for (int k = 0; k < 100; k++)
            {
                elevationInfo = (SIMCONNECT_DATA_GROUND_INFO)groundinfo.rgData[k];
                newX = x + (k % tileCols) * cellS;
                if (k % tileCols == 0)
                    newY++;
                elevationRect.X = newX;
                elevationRect.Y = y + newY * cellS;
                elevationRect.Width = cellS;
                elevationRect.Height = cellS;
                Brush elevationBrush = GetElevationBrushColor(elevationInfo.fAlt);
                g.FillRectangle(elevationBrush, elevationRect.X, elevationRect.Y, elevationRect.Width, elevationRect.Height); 
            }
        }
        /// <summary>
        /// Same altitude bands as GetElevationBrushColor, returning pens instead of brushes.
        /// </summary>
        private Pen GetElevationPenColor(double elev)
        {
            if (elev > Global.GlobVars.Altitude + 1500)
                return Pens.DarkRed;
            else
                if (elev > Global.GlobVars.Altitude + 100 && elev <= Global.GlobVars.Altitude + 1500)
                    return Pens.OrangeRed;
                else
                    if (elev > Global.GlobVars.Altitude - 100 && elev <= Global.GlobVars.Altitude + 100)
                        return Pens.Black;
                    else
                        if (elev > Global.GlobVars.Altitude - 1000 && elev <= Global.GlobVars.Altitude - 100)
                        {
                            if (Global.GlobVars.OnGround == 1)
                                return Pens.Black;
                            else
                                return Pens.Yellow;
                        }
                        else
                            if (elev > Global.GlobVars.Altitude - 2000 && elev <= Global.GlobVars.Altitude - 1000)
                            {
                                if (Global.GlobVars.OnGround == 1)
                                    return Pens.Black;
                                else
                                    return Pens.GreenYellow;
                            }
                            else
                                if (elev < Global.GlobVars.Altitude - 2000)
                                    return Pens.Black;
                                else
                                    return Pens.Transparent;
        }
        /// <summary>
        /// Colours terrain against the aircraft altitude: above +1500 dark red, +100 to +1500
        /// orange-red, within ±100 black. Bands down to -1000 and -2000 are yellow and green-yellow
        /// in flight but black on the ground, and below -2000 is black. At altitude 3000, terrain
        /// at 4000 is orange-red, at 2500 yellow, and at exactly 1000 transparent.
        /// </summary>
        private Brush GetElevationBrushColor(double elev)
        {
            if (elev > Global.GlobVars.Altitude + 1500)
                return Brushes.DarkRed;
            else
                if (elev > Global.GlobVars.Altitude + 100 && elev <= Global.GlobVars.Altitude + 1500)
                    return Brushes.OrangeRed;
                else
                    if (elev > Global.GlobVars.Altitude - 100 && elev <= Global.GlobVars.Altitude + 100)
                        return Brushes.Black;
                    else
                        if (elev > Global.GlobVars.Altitude - 1000 && elev <= Global.GlobVars.Altitude - 100)
                        {
                            if (Global.GlobVars.OnGround == 1)
                                return Brushes.Black;
                            else
                                return Brushes.Yellow;
                        }
                        else
                            if (elev > Global.GlobVars.Altitude - 2000 && elev <= Global.GlobVars.Altitude - 1000)
                            {
                                if (Global.GlobVars.OnGround == 1)
                                    return Brushes.Black;
                                else
                                    return Brushes.GreenYellow;
                            }
                            else
                                if (elev < Global.GlobVars.Altitude - 2000)
                                    return Brushes.Black;
                                else
                                    return Brushes.Transparent;
        }
        /// <summary>
        /// Sets the proximity box to ±1600 around the aircraft for the next grid request, then
        /// reads the proximity elevations as a 10x10 grid indexed y*10+x. It steps five cells from
        /// the centre along the heading, raising the predicted altitude each step; index errors are
        /// caught and give false.
        /// </summary>
        private bool CheckFlightPath(float hdg, int alt, int tolerance)
        {
            if (SCH == null) return false;
            if (Global.GlobVars.OnGround == 1) return false;
            Global.GlobVars.Logic_lat1 = Global.GlobVars.LatitudeOffset(Global.GlobVars.Latitude, -1600);
            Global.GlobVars.Logic_lat2 = Global.GlobVars.LatitudeOffset(Global.GlobVars.Latitude, 1600);
            Global.GlobVars.Logic_lon1 = Global.GlobVars.LongitudeOffset(Global.GlobVars.Longitude, Global.GlobVars.Latitude, -1600);
            Global.GlobVars.Logic_lon2 = Global.GlobVars.LongitudeOffset(Global.GlobVars.Longitude, Global.GlobVars.Latitude, 1600);

            // alt arrives as height above ground, so adding Ground_Alt restores an altitude
            // comparable with the elevation samples.
            double dAlt = alt + Global.GlobVars.Ground_Alt;
            double[] elv = SCH.GetElevations();
            // At heading 90 stepx is 1 and stepy 0, so the checked cells are 55 through 59.
            double stepy = Math.Sin(Global.GlobVars.DegToRad((hdg-90)));
            double stepx = Math.Cos(Global.GlobVars.DegToRad((hdg-90)));
            double x = 5;
            double y = 5;
            // The vertical speed scaled by IAS/5 is added to the predicted altitude at each step.
            double deltaAlt = Global.GlobVars.Vert_Speed * (Global.GlobVars.IAS/5);
            int index = 0;
            try
            {
                for (int i = 0; i < 5; i++)
                {
                    index = (int)(y * 10 + x);
                    // Alerts when terrain rises above the predicted altitude less the tolerance:
                    // with tolerance 500 and dAlt 3000, terrain above 2500 matches.
                    if (elv[index] > (dAlt - tolerance))
                    {
                        return true;
                    }
                    x = x + stepx;
                    y = y - stepy;
                    dAlt = dAlt + deltaAlt;
                }
            }
            catch (Exception e) 
            {
                Console.WriteLine("CheckFlightPath EXCEPTION! " + e.Message);
            }
            return false;
        }
        private void TimedSpeak(string speech)
        {
            // Rate limit of one callout every two seconds; when fmodes[3] (TAWS) is INH the
            // callouts are suppressed.
            if (swSpeak.ElapsedMilliseconds > 2000 && (fmodes[3] != FUNCTION_MODE.INH))
            {
                Sound.SpeakAsMale(speech);
                swSpeak.Restart();
            }
        }
        /// <summary>
        /// Runs once a second: it works out the flight phase, speaks callouts, sets warning_msg,
        /// can switch to REL, and sends alert strings over UDP.
        /// </summary>
        private void Logic()
        {
            try
            {
                warning_msg = WARNING_MSG.NO_WARNING;
                // Height above ground, compared with the 500, 200 and 3000 thresholds below.
                double alt = Global.GlobVars.Altitude - Global.GlobVars.Ground_Alt;
                bearing1 = GetHeadingForBearingMode(BRG_Mode1);
                bearing2 = GetHeadingForBearingMode(BRG_Mode2);
                // Only a change in OnGround resets the phase: touching down gives ON_GROUND, and
                // lifting off gives TAKEOFF.
                if (Global.GlobVars.OnGround != prevOnGround)
                {
                    if (Global.GlobVars.OnGround == 1)
                    {
                        fstatus = FLIGHT_STATUS.ON_GROUND;
                    }
                    else
                    {
                        fstatus = FLIGHT_STATUS.TAKEOFF;
                    }
                    prevOnGround = Global.GlobVars.OnGround;
                }
                if (Global.GlobVars.OnGround == 0)
                {
                    // Fires when the height crosses 500 downward between two runs in flight, for
                    // example from 620 to 480.
                    if (fstatus == FLIGHT_STATUS.INFLIGHT && alt < 500 && prevalt > 500)
                    {
                        TimedSpeak("Five Hundred");
                    }
                    // TAKEOFF becomes INFLIGHT once the height exceeds 3000, which enables the
                    // checks that follow.
                    if (alt > 3000)
                    {
                        fstatus = FLIGHT_STATUS.INFLIGHT;
                    }
                    // IsNormMode(TAWS_Buttons.TOPO) reads inhibit flag 1, which the menu shows as
                    // FLAPS.
                    if (fstatus == FLIGHT_STATUS.INFLIGHT && alt < 200 && Global.GlobVars.Flap_Extension < 10 && IsNormMode(TAWS_Buttons.TOPO))
                    {
                        TimedSpeak("Too Low Flaps");
                    }
                    // During TAKEOFF, any loss of height since the last run gives "Don't Sink" and
                    // the pull-up overlay.
                    if (fstatus == FLIGHT_STATUS.TAKEOFF && alt < prevalt)
                    {
                        TimedSpeak("Don't Sink");
                        warning_msg = WARNING_MSG.PULL_UP;
                    }
                    // The terrain look-ahead runs only if no warning is set yet, with a 500
                    // margin.
                    if (warning_msg == WARNING_MSG.NO_WARNING && CheckFlightPath((float)Global.GlobVars.Heading, (int)alt, 500))
                    {
                        // With the gear down or in cruise, the caution overlay is shown and "Pull
                        // Up" is spoken; otherwise the pull-up overlay is shown without speech.
                        if (Global.GlobVars.IsGearDown() || fstatus == FLIGHT_STATUS.INFLIGHT)
                        {
                            warning_msg = WARNING_MSG.CAUTION_TERRAIN;
                            TimedSpeak("Pull Up");
                        }
                        else
                        {
                            warning_msg = WARNING_MSG.PULL_UP;
                        }
                    }
                }
                // Any warning switches to the terrain screen unless TAWS is inhibited in the menu.
                if ((fmodes[3] != FUNCTION_MODE.INH) && (warning_msg != WARNING_MSG.NO_WARNING))
                    mode = OpMode.REL;

                // PULL_UP sends the string TAWSCAUTION and CAUTION_TERRAIN sends TAWSWARNING;
                // nothing is sent with no warning.
                if (warning_msg == WARNING_MSG.PULL_UP)
                    udpport.SendData(Properties.Settings.Default.AlertIP, "%TAWSCAUTION%", Properties.Settings.Default.AlertPort);
                else
                    if (warning_msg == WARNING_MSG.CAUTION_TERRAIN)
                        udpport.SendData(Properties.Settings.Default.AlertIP, "%TAWSWARNING%", Properties.Settings.Default.AlertPort);

                // The flap override state is sent on every run, not only when it changes.
                if (fmodes[1] == FUNCTION_MODE.INH)
                    udpport.SendData(Properties.Settings.Default.AlertIP, "%GPWSFLAPOVRD%", Properties.Settings.Default.AlertPort);
                else
                    udpport.SendData(Properties.Settings.Default.AlertIP, "%GPWSFLAPACTIVE%", Properties.Settings.Default.AlertPort);

                // Updated last, so a run that throws keeps the previous value.
                prevalt = alt;
            }
            catch (Exception e)
            {
                Console.WriteLine("Logic EXCEPTION! " + e.Message);
            }
        }
        /// <summary>
        /// Casts the button value to an fmodes index, so TOPO reads entry 1.
        /// </summary>
        private bool IsNormMode(TAWS_Buttons b)
        {
            return fmodes[(int)b] == FUNCTION_MODE.NORM;
        }
        /// <summary>
        /// Polls up to 16 joysticks; when a stick's button mask changes, the lowest set bit becomes
        /// a name like "J0B3" for mask 0b1000. A release to mask 0 gives -1, so nothing fires.
        /// </summary>
        private void PollJoystick()
        {
            for (int k = 0; k < 16; k++)
            {
                if (Joystick.IsStickActive(k) > 0)
                {
                    int bflag = Joystick.GetStickButtons(k);
                    if (bflag != btns[k])
                    {
                        int idx = GetBtnIndex(bflag);
                        if (idx > -1)
                        {
                            string jbtn = "J" + k.ToString() + "B" + idx.ToString();
                            ProcessJoystickPress(jbtn);
                        }
                        btns[k] = bflag;
                    }
                }
            }
        }
        /// <summary>
        /// Fires every button whose config line matches, so one joystick string listed on several
        /// lines triggers each of those buttons.
        /// </summary>
        private void ProcessJoystickPress(string jbtn)
        {
            // Reads at most 16 lines; a config file may hold fewer.
            if (settings == null) return;
            for (int k = 0; k < 16 && k < settings.Length; k++)
            {
                if (jbtn == settings[k])
                {
                    ProcessButton((TAWS_Buttons)k);
                }
            }
        }
        /// <summary>
        /// Returns the lowest set bit of the mask, or -1 when no bit is set.
        /// </summary>
        private int GetBtnIndex(int bvalue)
        {
            for (int k = 0; k < 32; k++)
            {
                if (Global.GlobVars.IsBitSet(bvalue, k))
                {
                    return k;
                }
            }
            return -1;
        }
        /// <summary>
        /// Draws the menu on a 1024x1024 bitmap that is scaled to the window; inhibited entries are
        /// yellow and show OVRD or INH. The local srcrect covers the whole bitmap.
        /// </summary>
        private void DrawMENU(SDL.SDL_Rect dstrect)
        {
            SDL.SDL_Rect srcrect = new SDL.SDL_Rect();
            srcrect.x = 0;
            srcrect.y = 0;
            srcrect.w = 1024;
            srcrect.h = 1024;

            Bitmap compbm = new Bitmap(1024, 1024);
            Graphics menu = Graphics.FromImage(compbm);
            menu.Clear(Color.Black);

            string txt = "";
            Font bigF = new Font("Arial", 38, FontStyle.Bold);
            Font smallF = new Font("Arial", 30, FontStyle.Bold);
            Brush entryBrush = fmodes[0] == FUNCTION_MODE.NORM ? Brushes.White : Brushes.Yellow;
            menu.DrawString("-", smallF, entryBrush, 70, 210);
            menu.DrawString("GLIDESLOPE", smallF, entryBrush, 90, 190);
            txt = fmodes[0] == FUNCTION_MODE.NORM ? "NORM" : "OVRD";
            menu.DrawString(txt, smallF, entryBrush, 90, 230);

            entryBrush = fmodes[1] == FUNCTION_MODE.NORM ? Brushes.White : Brushes.Yellow;
            menu.DrawString("-", smallF, entryBrush, 70, 355);
            menu.DrawString("FLAPS", smallF, entryBrush, 90, 335);
            txt = fmodes[1] == FUNCTION_MODE.NORM ? "NORM" : "OVRD";
            menu.DrawString(txt, smallF, entryBrush, 90, 375);

            entryBrush = fmodes[2] == FUNCTION_MODE.NORM ? Brushes.White : Brushes.Yellow;
            menu.DrawString("-", smallF, entryBrush, 70, 545);
            menu.DrawString("TFC DISPLAY", smallF, entryBrush, 90, 530);
            txt = fmodes[2] == FUNCTION_MODE.NORM ? "NORM" : "INH";
            menu.DrawString(txt, smallF, entryBrush, 90, 570);

            entryBrush = fmodes[3] == FUNCTION_MODE.NORM ? Brushes.White : Brushes.Yellow;
            menu.DrawString("-", smallF, entryBrush, 70, 685);
            menu.DrawString("TAWS", smallF, entryBrush, 90, 670);
            txt = fmodes[3] == FUNCTION_MODE.NORM ? "NORM" : "INH";
            menu.DrawString(txt, smallF, entryBrush, 90, 710);

            menu.DrawString("-", smallF, Brushes.GreenYellow, 140, 830);
            menu.DrawString("EXIT", smallF, Brushes.GreenYellow, 170, 820);

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Far;
            menu.DrawString("-", smallF, Brushes.White, 925, 250);
            menu.DrawString("MANUAL", smallF, Brushes.White, 925, 230, sf);
            menu.DrawString("BRIGHTNESS", smallF, Brushes.White, 925, 270, sf);
            Pen pen = new Pen(Brushes.White, 10);
            menu.DrawLine(pen, 890, 330, 890, 560);
            menu.DrawString("100", smallF, Brushes.White, 925, 570, sf);

            sf.Alignment = StringAlignment.Center;
            menu.DrawString("MSG", smallF, Brushes.Yellow, 340, 890, sf);
            menu.DrawString("|", smallF, Brushes.Yellow, 340, 930, sf);

            menu.DrawString("TEST", smallF, Brushes.White, 690, 890, sf);
            menu.DrawString("|", smallF, Brushes.White, 690, 930, sf);

            IntPtr ptr = SDL_Helper.SDL2_Helper.CSBitmapToSDLTexture(compbm, prenderer);
            pen.Dispose(); sf.Dispose(); bigF.Dispose(); smallF.Dispose(); menu.Dispose(); compbm.Dispose();
            SDL.SDL_SetRenderDrawColor(prenderer, 0, 0, 0, 0xFF);
            SDL.SDL_RenderClear(prenderer);
            SDL.SDL_RenderCopy(prenderer, ptr, ref srcrect, ref dstrect);
            SDL.SDL_DestroyTexture(ptr);
        }
        /// <summary>
        /// About screen: the about image with the navigation database cycle lines under it.
        /// </summary>
        private void DrawTEST(SDL.SDL_Rect dstrect)
        {
            SDL.SDL_RenderClear(prenderer);
            SDL.SDL_RenderCopy(prenderer, pabout, ref srcrect, ref dstrect);
            DrawStringRel("(c) 2015-2016", 0.5f, 0.8f, font22, 0xFFFFFFFF, true, false);
            DrawStringRel("NAV Database", 0.5f, 0.45f, font32, 0xFFFFFFFF, true, false);
            DrawStringRel(this.AIRAC_Start, 0.5f, 0.55f, fontAIRAC, 0xFFFFFFFF, true, false);
            DrawStringRel(this.AIRAC_End, 0.5f, 0.6f, fontAIRAC, 0xFFFFFFFF, true, false);
            DrawStringRel(this.AIRAC_Cycle, 0.5f, 0.65f, fontAIRAC, 0xFFFFFFFF, true, false);
        }

        /// <summary>
        /// Returns the value column of the row at position line in query order, or "" when there
        /// are fewer rows.
        /// </summary>
        private string GetAIRAC_Cycle(int line)
        {
            string sql = "Select key, val From config";
            int i = 0;
            OdbcDataReader dr = navDB.ExecuteReader(sql);
            while (dr.Read())
            {
                if (i == line) 
                {
                    string val = dr[1].ToString();
                    dr.Close();
                    return val;
                }
                i++;
            }
            dr.Close();
            return "";
        }

        /// <summary>
        /// Started in InitializeVars and restarted in MainLoop after each four-second grid request.
        /// </summary>
        private Stopwatch tmrElevReq = new Stopwatch();
    
        /// <summary>
        /// Windows imports used to drag the borderless window and keep it topmost.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "ReleaseCapture")]
	    public static extern bool ReleaseCapture();
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);
    }
}
