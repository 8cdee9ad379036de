/*
 * Connects a native joystick driver library to the shared joystick tables in Global.GlobVars.
 * Initialize starts the driver, builds settings objects for 16 devices with 8 axes and 32 buttons
 * each, loads a settings file for each device and then starts a 100 ms poll timer. On each tick
 * the poll reads axes for every device and buttons for active devices, storing them through
 * GlobVars.SetAxis and SetBtn, so other code reads joystick state from GlobVars.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Timers;

namespace TAWS
{
	public static class Joystick
	{
		//****************************************************
		//	Joystick DLL Functions Importation Section
		//****************************************************
		[DllImport("Stick32.dll", EntryPoint = "INIT@0")]
		static extern void Init();

		[DllImport("Stick32.dll", EntryPoint = "JOYSTART@0")]
		public static extern void JoyStart();

		[DllImport("Stick32.dll", EntryPoint = "JOYSTOP@0")]
		public static extern void JoyStop();

		[DllImport("Stick32.dll", EntryPoint = "ISSTICKACTIVE@4")]
		public static extern int IsStickActive(int stknum);

		[DllImport("Stick32.dll", EntryPoint = "GETSTICKBUTTONS@4")]
		public static extern int GetStickButtons(int stknum);

		[DllImport("Stick32.dll", EntryPoint = "GETSTICKAXIS@36")]
		public static extern int GetStickAxis(int stknum, ref float axis1, ref float axis2, ref float axis3, ref float axis4, ref float axis5, ref float axis6, ref float axis7, ref float axis8);

		//********************************
		//	Joystick global variables
		//********************************
		public static JoyDeviceSettings[] JSettings = new JoyDeviceSettings[16];
		/// <summary>
		/// A scratch buffer reused for every device on each poll, so after a poll it holds only the
		/// last device's values.
		/// </summary>
		public static float[] Axis = new float[8];
		public static int[,] AxisOffsets = new int[16, 8];

		/// <summary>
		/// Guards Initialize so that a second call neither restarts the driver nor attaches a
		/// second timer handler.
		/// </summary>
		private static bool Initialized = false;
		private static System.Timers.Timer tmrPoll = new System.Timers.Timer();

		#region Joystick Polling Methods
		public static void Initialize()
		{
			if (Initialized) return;

			// The driver is initialised and started before any settings are loaded or polling
			// begins.
			Joystick.Init();
			Joystick.JoyStart();
			// Load joystick settings files
			for (int i1 = 0; i1 < 16; i1++)
			{
				// Create new JoyDevice object
				JSettings[i1] = new JoyDeviceSettings();
				// Create axis settings objects
				for (int ax = 0; ax < 8; ax++)
				{
					JSettings[i1].AxisSettings[ax] = new JoyAxisSettings();
				}
				// Create button settings objects
				for (int bt = 0; bt < 32; bt++)
				{
					JSettings[i1].BtnSettings[bt] = new JoyButtonSettings();
				}
				// Load the settings from file

				var filename = Application.CommonAppDataPath + string.Format("\\jdevice{0:00}.axis", i1);
				JSettings[i1].Load(filename);
			}

			Initialized = true;
			tmrPoll.Elapsed += new ElapsedEventHandler(tmrPoll_Elapsed);
			tmrPoll.Interval = 100; //milliseconds
			tmrPoll.Enabled = true;
		}

		static void tmrPoll_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The timer is disabled during the read so a slow poll cannot overlap the next tick on
			// another thread-pool thread; it is re-enabled only after both reads return.
			tmrPoll.Enabled = false;
			ReadJoystickData();
			ReadJoystickButtons();
			tmrPoll.Enabled = true;
		}

		public static void ReadJoystickData()
		{
			for (int i1=0; i1<16; i1++) // Device
			{
				// Axes are read for all 16 devices, whether or not a device is active.
				GetStickAxis(i1, ref Axis[0], ref Axis[1], ref Axis[2], ref Axis[3], ref Axis[4], ref Axis[5], ref Axis[6], ref Axis[7]);
				Global.GlobVars.SetAxis(i1, 0, Axis[0]);
				Global.GlobVars.SetAxis(i1, 1, Axis[1]);
				Global.GlobVars.SetAxis(i1, 2, Axis[2]);
				Global.GlobVars.SetAxis(i1, 3, Axis[3]);
				Global.GlobVars.SetAxis(i1, 4, Axis[4]);
				Global.GlobVars.SetAxis(i1, 5, Axis[5]);
				Global.GlobVars.SetAxis(i1, 6, Axis[6]);
				Global.GlobVars.SetAxis(i1, 7, Axis[7]);
			}
		}	// Close ReadJoystickData()

		public static void ReadJoystickButtons()
		{
			int btns = 0;
			int btn = 0;

			for (int i1 = 0; i1 < 16; i1++)	// Device
			{
				// Inactive devices are skipped, so their GlobVars entries keep whatever values
				// were last stored.
				if (Joystick.IsStickActive(i1) != 0)
				{
					btns = Joystick.GetStickButtons(i1);
					// Only bits 0 to 15 are mapped, to buttons 0 to 15; for example btns = 5 sets
					// buttons 0 and 2 to 1 and the rest to 0.
					for (int i2 = 0; i2 < 16; i2++)	// Button
					{
						if ((btns & (1 << i2)) == 0) btn = 0; else btn = 1;
						Global.GlobVars.SetBtn(i1, i2, btn);
					}
				}
			}
		}// Close ReadJoystickButtons()
		#endregion
	}
}
