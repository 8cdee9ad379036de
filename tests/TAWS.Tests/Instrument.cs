using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using SDL2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TAWS.Tests
{
    /// <summary>
    /// Runs TAWS as Program.Main joins it: a TAWS_RMI whose MainLoop runs on a thread of its own,
    /// behind the licence check, whose DEMO box is answered as a user would. The simulator,
    /// joystick and nav database are the stand-ins' files in a folder of the tests' own; input
    /// goes in as SDL events.
    /// </summary>
    sealed class Instrument : IDisposable
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "taws-tests");
        public static readonly string SimFile = Path.Combine(Dir, "sim.txt");
        public static readonly string StickFile = Path.Combine(Dir, "sticks.txt");
        public static readonly string CfgFile = Application.CommonAppDataPath + "\\TAWS.cfg";

        /// <summary>In flight near PANC, avionics on, heading north.</summary>
        public static readonly string[] Flight =
        {
            "AVIONICS MASTER SWITCH=1", "ELECTRICAL AVIONICS BUS VOLTAGE=28", "Plane Latitude=61.17",
            "Plane Longitude=-149.99", "Plane Altitude=2500", "Plane Heading Degrees True=0", "Ground Altitude=0",
            "Airspeed Indicated=140", "VERTICAL SPEED=0", "SIM ON GROUND=0", "GEAR CENTER POSITION=0",
            "FLAPS HANDLE PERCENT=0", "NAV RELATIVE BEARING TO STATION:1=45", "NAV RELATIVE BEARING TO STATION:2=300",
            "ADF RADIAL:1=120", "GPS WP BEARING=200", "METAR=PANC 141253Z 27010KT 10SM FEW040 M05/M10 A2992"
        };

        static Instrument()
        {
            Directory.CreateDirectory(Dir);
            string db = Path.Combine(Dir, "navdata.db");
            File.Delete(db);
            Process sqlite = Process.Start(new ProcessStartInfo("sqlite3", db) { UseShellExecute = false, RedirectStandardInput = true });
            sqlite.StandardInput.WriteLine(File.ReadAllText("navdata.sql"));
            sqlite.StandardInput.WriteLine("insert into config values ('end', '2027-01-21'), ('cycle', '2613'), ('start', '2026-12-24');");
            // PALH, beside the aircraft, has only a short runway.
            sqlite.StandardInput.WriteLine("insert into Airports values (1, 'PANC', 61.1744, -149.9964), (2, 'PAMR', 61.2135, -149.8442), (3, 'PALH', 61.1866, -149.9653);");
            sqlite.StandardInput.WriteLine("insert into Runways values (1, 10600), (2, 4000), (3, 2200);");
            sqlite.StandardInput.Close();
            sqlite.WaitForExit();
            File.WriteAllText(Path.Combine(Dir, "odbc.ini"), "[navdata]\nDriver=SQLite3\nDatabase=" + db + "\n");
            Environment.SetEnvironmentVariable("ODBCINI", Path.Combine(Dir, "odbc.ini"));
            Environment.SetEnvironmentVariable("SIMCONNECT_STATE", SimFile);
            Environment.SetEnvironmentVariable("STICK32_STATE", StickFile);
        }

        public TAWS_RMI Rmi;
        readonly Thread thread;

        /// <summary>Starts the program with these simulator state lines; null: no simulator.</summary>
        public Instrument(string[] sim)
        {
            File.Delete(SimFile);
            File.Delete(StickFile);
            if (sim != null) File.WriteAllLines(SimFile, sim);
            // What a new process starts with.
            typeof(Global.GlobVars).TypeInitializer.Invoke(null, null);
            Global.GlobVars.ElectricalAvionicsBusVoltage = -1;
            SimConnectHelper.SimConnectHelper.IsConnected = false;
            dlgST3400cfg.Loaded = false;
            thread = new Thread(() => { try { Rmi = new TAWS_RMI(); Rmi.MainLoop(); } catch (Exception e) { Console.Error.WriteLine(e); throw; } }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Answer("LICENSE");
            Until(() => Get<IntPtr>("prenderer") != IntPtr.Zero && Get<System.Drawing.Bitmap>("mapBMP") != null);
            // Connected, and the first reply in: from now on a page button is not undone by a dark screen.
            if (sim != null) Until(() => SimConnectHelper.SimConnectHelper.IsConnected && Global.GlobVars.ElectricalAvionicsBusVoltage != -1);
        }

        public Instrument() : this(Flight) { }

        public void Dispose()
        {
            TAWS_RMI.running = false;
            thread.Join(20000);
        }

        public bool Ended { get { return thread.Join(0); } }

        public static void Until(Func<bool> condition, int ms = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits for the box with this caption and presses its button.</summary>
        public static void Answer(string caption)
        {
            Form box = null;
            Until(() => (box = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Text == caption)) != null);
            box.BeginInvoke((MethodInvoker)box.Close);
            Until(() => !Application.OpenForms.Cast<Form>().ToArray().Contains(box));
        }

        public T Get<T>(string name)
        {
            FieldInfo f = typeof(TAWS_RMI).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            return Rmi == null ? default(T) : (T)f.GetValue(Rmi);
        }

        public void Set(string name, object value)
        {
            typeof(TAWS_RMI).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Rmi, value);
        }

        public string Mode { get { return Get<object>("mode").ToString(); } }

        /// <summary>Runs on the program's own thread, as its timers and events do.</summary>
        public void OnUi(Action a)
        {
            Get<Form>("SCH").Invoke(a);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(TAWS_RMI).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Rmi, args);
        }

        /// <summary>Sets (or adds) a line of the simulator's state file.</summary>
        public static void Sim(string name, object value)
        {
            var lines = File.ReadAllLines(SimFile).Where(l => !l.StartsWith(name + "=")).ToList();
            lines.Add(name + "=" + value);
            // Replaced whole, so the program never reads a half-written file.
            File.WriteAllLines(SimFile + ".new", lines);
            File.Replace(SimFile + ".new", SimFile, null);
        }

        // The library's own name: the SDL2 stand-in's dllmap does not apply to this assembly.
        [DllImport("libSDL2-2.0.so.0", CallingConvention = CallingConvention.Cdecl)]
        static extern int SDL_PushEvent(ref SDL.SDL_Event e);

        public static void Push(SDL.SDL_Event e)
        {
            Assert.Equal(1, SDL_PushEvent(ref e));
        }

        /// <summary>A left press and release at a point of the window.</summary>
        public static void Click(int x, int y)
        {
            SDL.SDL_Event e = new SDL.SDL_Event();
            e.button.type = SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN;
            e.button.button = SDL.SDL_BUTTON_LEFT;
            e.button.x = x;
            e.button.y = y;
            Push(e);
            e.button.type = SDL.SDL_EventType.SDL_MOUSEBUTTONUP;
            Push(e);
        }

        /// <summary>Clicks the middle of an on-screen button, scaled to the window.</summary>
        public void Press(string button)
        {
            var r = Get<System.Collections.Generic.List<System.Drawing.Rectangle>>("hotspots")[(int)Enum.Parse(typeof(TAWS_RMI.TAWS_Buttons), button)];
            float aspect = Get<float>("xAspect");
            Click((int)((r.X + r.Width / 2) * aspect), (int)((r.Y + r.Height / 2) * aspect));
        }

        /// <summary>The keys pressed in turn, then released.</summary>
        public static void Keys(params SDL.SDL_Scancode[] keys)
        {
            SDL.SDL_Event e = new SDL.SDL_Event();
            foreach (var k in keys)
            {
                e.key.type = SDL.SDL_EventType.SDL_KEYDOWN;
                e.key.keysym.scancode = k;
                Push(e);
            }
            e.key.type = SDL.SDL_EventType.SDL_KEYUP;
            Push(e);
        }

        public static void WindowEvent(SDL.SDL_WindowEventID id, int data1 = 0, int data2 = 0)
        {
            SDL.SDL_Event e = new SDL.SDL_Event();
            e.window.type = SDL.SDL_EventType.SDL_WINDOWEVENT;
            e.window.windowEvent = id;
            e.window.data1 = data1;
            e.window.data2 = data2;
            Push(e);
        }
    }
}
