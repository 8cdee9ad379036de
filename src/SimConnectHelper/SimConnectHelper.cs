/*
 * Runs a hidden Windows Forms window that owns one static SimConnect session to Prepar3D, pumps
 * that session's messages through the window procedure, and copies aircraft, weather and ground
 * replies into Global.GlobVars. After Load, a 2-second timer calls StartSimConnect until a
 * connection attempt succeeds, and the quit handler turns the timer back on. Data definitions are
 * registered right after connecting, so RequestData and the instrument setters depend on a live
 * session. The weather setters build METAR strings from the last observed METAR, a wind group and
 * a visibility group. Ground elevation grids are requested through RequestGroundInfo and read back
 * from the latest GROUND_PROX reply.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Linq;
using LockheedMartin.Prepar3D.SimConnect;
using System.Diagnostics;

namespace SimConnectHelper
{
    /// <summary>
    /// Provides capabilities to get data from simconnect and update displays
    /// </summary>
    public class SimConnectHelper : Form
    {
        /// <summary>
        /// Window message number given to SimConnect, so its notifications are posted to this form
        /// and picked out in DefWndProc.
        /// </summary>
        const int WM_USER_SIMCONNECT = 0x0402;
        /// <summary>
        /// Static flag that turns true when the form is first shown and false when it closes.
        /// </summary>
        public static bool Loaded = false;
        /// <summary>
        /// Changed only by the open and quit handlers, so it means the simulator has acknowledged
        /// the session, not merely that a SimConnect object exists.
        /// </summary>
        public static bool IsConnected = false;
        /// <summary>
        /// Static, so every instance shares one session; StartSimConnect and StopConnection dispose
        /// it before it is replaced or cleared.
        /// </summary>
        static SimConnect SimObject = null;

        /// <summary>
        /// Holds only the latest reply to the GROUND_PROX request, and stays null until the first
        /// one arrives.
        /// </summary>
        public SIMCONNECT_RECV_GROUND_INFO groundinfo;

        /// <summary>
        /// Owns timer1, so the Dispose override releases the timer along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set to 2000 ms in InitializeComponent; each tick makes one connection attempt.
        /// </summary>
        private System.Windows.Forms.Timer timer1;

        // define an event for the GroundDataRecvd event callback
        public delegate void _GroundDataRecvd(SimConnect sender, SIMCONNECT_RECV_GROUND_INFO data);
        /// <summary>
        /// Backing delegate for onGroundDataRecvd; it is null while nothing is subscribed, which is
        /// why SimObject_OnRecvGroundInfo checks it before invoking.
        /// </summary>
        private _GroundDataRecvd OnGroundDataRecvd;
        // public event definition with add and remove accessors
        public event _GroundDataRecvd onGroundDataRecvd
        {
            add { OnGroundDataRecvd += value; }
            remove { OnGroundDataRecvd -= value; }
        }

        /// <summary>
        /// Builds the timer and the window only; no connection is tried until the first tick after
        /// Load.
        /// </summary>
        public SimConnectHelper()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enabling the timer here puts the first connection attempt about two seconds after the
        /// form loads.
        /// </summary>
        private void SimConnectHelper_Load(object sender, EventArgs e)
        {
            timer1.Enabled = true;
            this.FormClosing += new FormClosingEventHandler(SimConnectHelper_FormClosing);
            this.Shown += new EventHandler(SimConnectHelper_Shown);
        }

        /// <summary>
        /// The form is hidden rather than closed, so its window handle stays available to receive
        /// SimConnect messages.
        /// </summary>
        void SimConnectHelper_Shown(object sender, EventArgs e)
        {
            this.Visible = false;
            Loaded = true;
        }

        /// <summary>
        /// Disposes the shared session before Loaded is cleared.
        /// </summary>
        void SimConnectHelper_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopConnection();
            Loaded = false;
        }

        /// <summary>
        /// SimConnect messages are handed to ReceiveMessage, which raises the OnRecv handlers on
        /// this window's thread; every other message goes to the base procedure. COM and
        /// access-violation errors raised while receiving are swallowed, and IsConnected is left
        /// unchanged.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            try
            {
                if (m.Msg == WM_USER_SIMCONNECT)
                {
                    // SimObject can be null after StopConnection while a posted message is still
                    // queued.
                    if (SimObject != null)
                    {
                        SimObject.ReceiveMessage();
                    }
                }
                else
                {
                    base.DefWndProc(ref m);
                }
            }
            catch (COMException)
            {
            }
            catch (AccessViolationException)
            {
            }
        }

        /// <summary>
        /// Each attempt disposes any old session first, so handlers are never attached twice to one
        /// object. If the constructor throws, for example because no simulator is running, the
        /// catch skips the rest and leaves the timer enabled for the next attempt.
        /// </summary>
        public void StartSimConnect()
        {
            try
            {
                StopConnection();
                // Reading Handle creates the window handle if it does not exist yet; SimConnect
                // posts WM_USER_SIMCONNECT to it.
                SimObject = new SimConnect("Managed Data Request", Handle, WM_USER_SIMCONNECT, null, 0);
                SimObject.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                SimObject.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                SimObject.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);
                SimObject.OnRecvWeatherObservation += new SimConnect.RecvWeatherObservationEventHandler(SimObject_OnRecvWeatherObservation);
                SimObject.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(simconnect_OnRecvSimobjectDataBytype);
                SimObject.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(SimObject_OnRecvSimobjectData);
                SimObject.OnRecvGroundInfo += new SimConnect.RecvGroundInfoEventHandler(SimObject_OnRecvGroundInfo);
                SimObject.WeatherSetModeGlobal();
                // Definitions belong to a session, so they must be registered again after every
                // new connection.
                InitSimConnectDefinitions();
                // Reached only when every step above succeeded, so a failed attempt keeps the
                // retry timer running.
                timer1.Enabled = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replies to the GROUND_PROX request are kept in groundinfo for GetElevations. Every other
        /// ground request goes to subscribers of onGroundDataRecvd.
        /// </summary>
        void SimObject_OnRecvGroundInfo(SimConnect sender, SIMCONNECT_RECV_GROUND_INFO data)
        {
            // The request ID is the value passed to RequestGroundInfo; each GROUND_PROX reply
            // overwrites the previous one.
            if (data.dwRequestID == (uint)SimConnectEnums.DEFINITIONS.GROUND_PROX)
            {
                groundinfo = data;
            }
            else
            {
                if (OnGroundDataRecvd != null)
                    OnGroundDataRecvd(sender, data);
            }
        }

        void SimObject_OnRecvWeatherObservation(SimConnect sender, SIMCONNECT_RECV_WEATHER_OBSERVATION data)
        {
            // InsertWindToMETAR later splits this string on spaces.
            Global.GlobVars.METAR_Current = data.szMetar;
        }

        /// <summary>
        /// Does nothing when no session exists. It does not clear IsConnected.
        /// </summary>
        public void StopConnection()
        {
            if (SimObject != null)
            {
                SimObject.Dispose();
                SimObject = null;
            }
        }

        private void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            IsConnected = true;
        }

        /// <summary>
        /// Turning the timer back on makes the next tick dispose this session and try to open a new
        /// one.
        /// </summary>
        private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            IsConnected = false;
            timer1.Enabled = true;
        }

        private void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {

        }

        /// <summary>
        /// The definition is used as both the request ID and the definition ID, which lets
        /// simconnect_OnRecvSimobjectDataBytype match dwRequestID against DEFINITIONS. A radius of
        /// 0 with type USER asks only for the user's aircraft. Without a session the call does
        /// nothing, and the reply arrives later through DefWndProc.
        /// </summary>
        public void RequestData(SimConnectEnums.DEFINITIONS def)
        {
            try
            {
                if (SimObject != null)
                {
                    SimObject.RequestDataOnSimObjectType(def, def,
                        0, SIMCONNECT_SIMOBJECT_TYPE.USER);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// SimConnect fills each registered struct field by field in the order the variables were
        /// added, so the order of each block must match the field order of the struct named in its
        /// RegisterDataDefineStruct. If any call throws, the catch leaves every later definition
        /// unregistered.
        /// </summary>
        public void InitSimConnectDefinitions()
        {
            if (SimObject == null)
                return;

            try
            {
                // define a data structure
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1, "Plane Heading Degrees True", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1, "Ground Altitude", "meters", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1, "Airspeed True", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1, "Airspeed Indicated", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1, "VERTICAL SPEED", "Feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.RegisterDataDefineStruct<SimConnectEnums.Aircraft_Data>(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1);

                // The first field is an INT32 and the rest are FLOAT64, so Aircraft_Data2 must use
                // the same types in the same order.
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2, "SIM ON GROUND", "bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2, "GEAR CENTER POSITION", "percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2, "FLAPS HANDLE PERCENT", "percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2, "NAV RELATIVE BEARING TO STATION:1", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2, "NAV RELATIVE BEARING TO STATION:2", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2, "ADF RADIAL:1", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2, "GPS WP BEARING", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.RegisterDataDefineStruct<SimConnectEnums.Aircraft_Data2>(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2);
                
                // Both values arrive as INT32, so the bus voltage is a whole number of volts.
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA4, "AVIONICS MASTER SWITCH", "bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA4, "ELECTRICAL AVIONICS BUS VOLTAGE", "volts", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.RegisterDataDefineStruct<SimConnectEnums.Aircraft_Data4>(SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA4);

                // HEADING INDICATOR
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.HEADING_INDICATOR, "AUTOPILOT HEADING LOCK DIR", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // SetHeadingBug writes through this one-field definition.
                SimObject.RegisterDataDefineStruct<SimConnectEnums.HeadingIndicator>(SimConnectEnums.DEFINITIONS.HEADING_INDICATOR);

                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.ALTIMETER_SETTING, "KOHLSMAN SETTING HG", "inHg", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // SetBaroAlt writes through this definition, in inches of mercury.
                SimObject.RegisterDataDefineStruct<SimConnectEnums.BaroPressure>(SimConnectEnums.DEFINITIONS.ALTIMETER_SETTING);

                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.NAV_OBS_SETTING, "NAV OBS:1", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // SetNAV_OBS writes through this definition.
                SimObject.RegisterDataDefineStruct<SimConnectEnums.NavOBS>(SimConnectEnums.DEFINITIONS.NAV_OBS_SETTING);

                // FLIGHT DIRECTOR
                SimObject.AddToDataDefinition(SimConnectEnums.DEFINITIONS.PITCH_REFERENCE, "AUTOPILOT FLIGHT DIRECTOR PITCH", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                SimObject.RegisterDataDefineStruct<SimConnectEnums.PitchReference>(SimConnectEnums.DEFINITIONS.PITCH_REFERENCE);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the last position read from an AIRCRAFT_DATA1 reply, which is 0,0 until one
        /// arrives. The observation comes back to SimObject_OnRecvWeatherObservation. With no
        /// session, the NullReferenceException is caught.
        /// </summary>
        public void RequestWeatherData()
        {
            try
            {
                SimObject.WeatherRequestObservationAtNearestStation(SimConnectEnums.DEFINITIONS.WEATHER_DATA, (float)Global.GlobVars.Latitude, (float)Global.GlobVars.Longitude);
            }
            catch (Exception)
            {
            }
        }

        void SimObject_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
        }

        /// <summary>
        /// dwData[0] is cast to the struct registered for the definition that matches the request
        /// ID. Any request ID not handled here stops in the debugger.
        /// </summary>
        private void simconnect_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            // The request IDs are the definitions handed to RequestData.
            if (data.dwRequestID == (uint)SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA1) // My Aircraft/User Aircraft data
            {
                SimConnectEnums.Aircraft_Data aircraft_data = (SimConnectEnums.Aircraft_Data)data.dwData[0];
                Global.GlobVars.Latitude = aircraft_data.latitude;
                Global.GlobVars.Longitude = aircraft_data.longitude;
                Global.GlobVars.Altitude = aircraft_data.altitude;
                // Truncated toward zero, so 359.7 becomes 359.
                Global.GlobVars.Heading = (int)aircraft_data.trueheading;
                // Meters are converted to feet and the fraction is dropped; GetVisibilitySetting
                // prints this value.
                Global.GlobVars.Ground_Alt = (int)Global.GlobVars.ConvertMetersToFeet(aircraft_data.groundaltitude);
                Global.GlobVars.TAS = aircraft_data.TAS;
                Global.GlobVars.IAS = aircraft_data.IAS;
                Global.GlobVars.Vert_Speed = aircraft_data.VS;
            }
            else if (data.dwRequestID == (uint)SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA2) // FLAP-EXTENSION/GROUND INFO
            {
                SimConnectEnums.Aircraft_Data2 ad2 = (SimConnectEnums.Aircraft_Data2)data.dwData[0];
                Global.GlobVars.OnGround = ad2.OnGround;
                Global.GlobVars.Flap_Extension = ad2.Flap_Extension;
                Global.GlobVars.Gear_Extension = ad2.Gear_Extension;
                Global.GlobVars.VOR1_Bearing = ad2.NAV1_Bearing;
                Global.GlobVars.VOR2_Bearing = ad2.NAV2_Bearing;
                Global.GlobVars.ADF1_Bearing = ad2.ADF_Radial;
                Global.GlobVars.GPS_Bearing = ad2.GPS_WP_Bearing;
            }
            else if (data.dwRequestID == (uint)SimConnectEnums.DEFINITIONS.AIRCRAFT_DATA4)
            {
                // Instruments
                SimConnectEnums.Aircraft_Data4 ad4 = (SimConnectEnums.Aircraft_Data4)data.dwData[0];
                Global.GlobVars.AvionicsMasterSwitch = ad4.AVIONICS_MASTER_SWITCH;
                Global.GlobVars.ElectricalAvionicsBusVoltage = ad4.ELECTRICAL_AVIONICS_BUS_VOLTAGE;
            }
            else
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Returns the bearing from the aircraft's last known position to the given point.
        /// </summary>
        private double BearingFromSimconnect(SIMCONNECT_DATA_LATLONALT ll)
        {
            return Global.GlobVars.Bearing(Global.GlobVars.Latitude, Global.GlobVars.Longitude,
                ll.Latitude, ll.Longitude);
        }

        /// <summary>
        /// Asks for a 10 by 10 grid of points between the two corners, given in degrees and feet.
        /// The ID decides the route: GROUND_PROX replies land in groundinfo, and all others go to
        /// onGroundDataRecvd. Only COMException is caught.
        /// </summary>
        public void RequestGroundInfo(SimConnectEnums.DEFINITIONS id, double minLat, double minLon, double minAlt, double maxLat, double maxLon, double maxAlt)
        {
            // request the read of the structure
            try
            {
                if (SimObject != null)
                {

                    SimObject.RequestGroundInfo(id, minLat, minLon, minAlt, maxLat, maxLon, maxAlt,
                        10, 10,
                        SIMCONNECT_GROUND_INFO_LATLON_FORMAT.DEGREES,
                        SIMCONNECT_GROUND_INFO_ALT_FORMAT.FEET,
                        (SIMCONNECT_GROUND_INFO_SOURCE_FLAG)0x10000
                        );
                }
            }
            catch (COMException)
            {
            }
        }

        /// <summary>
        /// Switches to global weather mode before setting the observation, then echoes the METAR to
        /// the console.
        /// </summary>
        public void SetWeatherMETAR(string strMETAR)
        {
            try
            {
                SimObject.WeatherSetModeGlobal();
                SimObject.WeatherSetObservation(0, strMETAR);
                System.Console.WriteLine(strMETAR);
            }
            catch (Exception)
            {
            }
        }

        public void SetWeatherTheme(string wxtheme)
        {
            try
            {
                // An empty theme name is passed through unchanged; "Fair" becomes
                // "weather/themes/Fair".
                String wxfile = wxtheme.Length == 0 ? "" : "weather/themes/" + wxtheme;
                SimObject.WeatherSetModeTheme(wxfile);
            }
            catch (Exception)
            {
            }
        }

        public void SetWeatherAndVisibility(string newMETAR, int ftVis)
        {
            try
            {
                // Every %VIS% in newMETAR is replaced. A null METAR throws, and the exception is
                // swallowed.
                SetWeatherMETAR(newMETAR.Replace("%VIS%", GetVisibilitySetting(ftVis)));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For example, direction 370, sustained 12 and gusting 20 give "01012G20KT ". Speeds of
        /// 100 or more print three digits.
        /// </summary>
        public void SetWind(int direction, int sustained, int gusting, int ftVis)
        {
            try
            {
                int lDirection = direction % 360;
                string szWind = lDirection.ToString("000") + sustained.ToString("00") + "G" + gusting.ToString("00") + "KT ";
                DateTime currentDate = DateTime.UtcNow;
                var szDateGlob = currentDate.ToString("ddHHmm");
                // Produces "GLOB <ddHHmm> <wind> <visibility> <remaining tokens> ", the day-time group on
                // the 24-hour clock; the %VIS% placeholder after the wind takes the visibility.
                string newMETAR = "GLOB " + szDateGlob + " " + InsertWindToMETAR(szWind + "%VIS% ") + " ";
                // Replace also fills any %VIS% carried over from the current METAR's tail.
                newMETAR = newMETAR.Replace("%VIS%", GetVisibilitySetting(ftVis));
                SetWeatherMETAR(newMETAR);
            }
            catch (Exception)
            {
            }
        }
        

        /// <summary>
        /// Keeps the given wind group and appends every token of METAR_Current from the fifth
        /// onward, each followed by a space. For "A B C D E F" with wind "W ", the result is "W E F
        /// ". With five or fewer tokens only the wind is returned, and a null METAR_Current throws.
        /// </summary>
        public string InsertWindToMETAR(string szWind)
        {
            string s = szWind;
            var arrMETAR = Global.GlobVars.METAR_Current.Split(' ');
            for (int x = 4; x < arrMETAR.Count(); x++)
            {
                s += arrMETAR[x] + " ";
            }
            return s;
        }

        /// <summary>
        /// Converts feet to statute miles (5280 ft per mile) and adds the ground altitude padded to
        /// four digits. For example, 10560 ft gives 2.0, so the result is "2SM&amp;B0761" when
        /// Ground_Alt is 761. Values of one mile or more are truncated, so 1.9 gives "1".
        /// </summary>
        public string GetVisibilitySetting(int ftVis)
        {
            //GLOB 290912 06013KT %VIS%SM&B0761 CB 13/11 A3001
            float visValue = ftVis / 5280.0f;
            // Below one mile, the value is rounded into a bucket: 2640 ft gives 0.5, which
            // EstimateFraction turns into "3/4".
            if (visValue < 1)
                return EstimateFraction(visValue) + "SM&B" + Global.GlobVars.Ground_Alt.ToString("0000");
            else
                return Math.Truncate(visValue).ToString() + "SM&B" + Global.GlobVars.Ground_Alt.ToString("0000");
        }

        /// <summary>
        /// Looks only at the fractional part: 0.05 gives "1/8", 0.3 gives "1/2", and 0.8 gives "1".
        /// A whole number, including zero, gives "", so zero visibility starts the group with
        /// "SM&amp;B".
        /// </summary>
        public string EstimateFraction(float value)
        {
            if (value - Math.Truncate(value) > 0 && value - Math.Truncate(value) < .1)
                return "1/8";
            else if (value - Math.Truncate(value) >= .1 && value - Math.Truncate(value) < .25)
                return "1/4";
            else if (value - Math.Truncate(value) >= .25 && value - Math.Truncate(value) < .5)
                return "1/2";
            else if (value - Math.Truncate(value) >= .5 && value - Math.Truncate(value) < .75)
                return "3/4";
            else if (value - Math.Truncate(value) >= .75 && value - Math.Truncate(value) < 1)
                return "1";
            else
                return "";
        }

        /// <summary>
        /// Each tick makes one attempt; StartSimConnect disables the timer when the attempt
        /// succeeds.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            StartSimConnect();
        }

        /// <summary>
        /// Copies the altitudes of the latest GROUND_PROX reply in row-major order and returns 100
        /// zeros when no reply has arrived.
        /// </summary>
        private double[] GetRotatedElevations(float hdgs)
        {
            var elevations = new double[10 * 10];

            if (groundinfo != null)
            {
                for (int rownum = 0; rownum < 10; rownum++)
                {
                    int colnum = 0;
                    while (colnum < 10)
                    {
                        // Row 2, column 3 reads point 23, the same index it is stored under.
                        var p = (SIMCONNECT_DATA_GROUND_INFO)groundinfo.rgData[rownum * 10 + colnum];
                        elevations[rownum * 10 + colnum] = p.fAlt;
                        colnum += 1;
                    }
                }

            }
            return elevations;
        }

        /// <summary>
        /// Returns 100 zeros until a GROUND_PROX reply has arrived. After that it copies the grid in
        /// reply order, so the reply must hold at least 100 points.
        /// </summary>
        public double[] GetElevations()
        {
            var elevations = new double[100];

            if (groundinfo != null)
            {
                for (int i = 0; i < 10 * 10; i++)
                {
                    var p = (SIMCONNECT_DATA_GROUND_INFO)groundinfo.rgData[i];
                    elevations[i] = p.fAlt;
                }
            }
            return elevations;
        }

        /// <summary>
        /// Object ID 0 is the user's aircraft. There is no try block, so a missing session throws
        /// to the caller, and HEADING_INDICATOR must already be registered.
        /// </summary>
        public void SetHeadingBug( double hbug )
        {
            SimConnectEnums.HeadingIndicator hi = new SimConnectEnums.HeadingIndicator();
            hi.HeadingInd = hbug;
            SimObject.SetDataOnSimObject(SimConnectEnums.DEFINITIONS.HEADING_INDICATOR, 0, SIMCONNECT_DATA_SET_FLAG.DEFAULT, hi);
        }

        /// <summary>
        /// Writes NAV OBS:1 on the user's aircraft and, like SetHeadingBug, needs a live session
        /// and a registered definition.
        /// </summary>
        public void SetNAV_OBS(double bearing)
        {
            SimConnectEnums.NavOBS obs = new SimConnectEnums.NavOBS();
            obs.Bearing = bearing;
            SimObject.SetDataOnSimObject(SimConnectEnums.DEFINITIONS.NAV_OBS_SETTING, 0, SIMCONNECT_DATA_SET_FLAG.DEFAULT, obs);
        }

        /// <summary>
        /// Sets the Kohlsman value in inHg; it throws to the caller when no session exists.
        /// </summary>
        public void SetBaroAlt(double inHG)
        {
            SimConnectEnums.BaroPressure baro = new SimConnectEnums.BaroPressure();
            baro.inHG = inHG;
            SimObject.SetDataOnSimObject(SimConnectEnums.DEFINITIONS.ALTIMETER_SETTING, 0, SIMCONNECT_DATA_SET_FLAG.DEFAULT, baro);
        }

        /// <summary>
        /// Releases the timer through components; the SimConnect session is closed separately in
        /// the FormClosing handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer is created disabled at 2000 ms, and Load enables it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 2000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // SimConnectHelper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(213, 39);
            this.ControlBox = false;
            this.Name = "SimConnectHelper";
            this.Text = "SimConnect";
            this.Load += new System.EventHandler(this.SimConnectHelper_Load);
            this.ResumeLayout(false);
        }
    }
}
