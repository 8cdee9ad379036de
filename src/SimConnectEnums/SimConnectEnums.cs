/*
 * Declares byte-packed structs that mirror blocks of simulation variables, and the enum of
 * definition IDs that names those blocks. Each struct's field order and types must match the order
 * and data types in which variables are added to its definition, because the sim fills the struct
 * as raw bytes.
 */
using LockheedMartin.Prepar3D.SimConnect;
using System;
using System.Runtime.InteropServices;

namespace SimConnectEnums
{
    // this is how you declare a data structure so that
    // it can be filled by the sim
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    struct Aircraft_Data4
    {
        /// <summary>
        /// Two 4-byte ints, so this struct is 8 bytes in total.
        /// </summary>
        public int AVIONICS_MASTER_SWITCH;
        public int ELECTRICAL_AVIONICS_BUS_VOLTAGE;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct Aircraft_Data
    {
        /// <summary>
        /// Eight doubles with no padding, so this struct is 64 bytes.
        /// </summary>
        public double latitude;
        public double longitude;
        public double altitude;
        public double trueheading;
        public double groundaltitude;
        public double TAS;
        public double IAS;
        public double VS;
    }
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    struct Aircraft_Data2
    {
        /// <summary>
        /// Pack=1 places the doubles right after this 4-byte int, so the struct is 4 + 6 × 8 = 52
        /// bytes with no padding.
        /// </summary>
        public int OnGround;
        public double Gear_Extension;
        public double Flap_Extension;
        public double NAV1_Bearing;
        public double NAV2_Bearing;
        public double ADF_Radial;
        public double GPS_WP_Bearing;
    }
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    struct Weather_Data
    {
        /// <summary>
        /// This field is marshalled as a fixed 256-character inline buffer, and the string is read
        /// up to its first null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public String METAR;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct BaroPressure
    {
        public double inHG;
    }
    [StructLayout(LayoutKind.Sequential,Pack =1)]
    struct HeadingIndicator
    {
        public double HeadingInd;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct PitchReference
    {
        public double PitchAngle;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct NavOBS
    {
        public double Bearing;
    }
    // this is how you declare the data definition IDs
    public enum DEFINITIONS
    {
        /// <summary>
        /// The values are implicit: the eight groups of eight run from GROUND_DATA1a = 0 to
        /// GROUND_DATA8h = 63, so AIRCRAFT_DATA1 is 64, and inserting an entry shifts every ID
        /// after it.
        /// </summary>
        GROUND_DATA1a, GROUND_DATA1b, GROUND_DATA1c, GROUND_DATA1d,
        GROUND_DATA1e, GROUND_DATA1f, GROUND_DATA1g, GROUND_DATA1h,
        GROUND_DATA2a, GROUND_DATA2b, GROUND_DATA2c, GROUND_DATA2d,
        GROUND_DATA2e, GROUND_DATA2f, GROUND_DATA2g, GROUND_DATA2h,
        GROUND_DATA3a, GROUND_DATA3b, GROUND_DATA3c, GROUND_DATA3d,
        GROUND_DATA3e, GROUND_DATA3f, GROUND_DATA3g, GROUND_DATA3h,
        GROUND_DATA4a, GROUND_DATA4b, GROUND_DATA4c, GROUND_DATA4d,
        GROUND_DATA4e, GROUND_DATA4f, GROUND_DATA4g, GROUND_DATA4h,
        GROUND_DATA5a, GROUND_DATA5b, GROUND_DATA5c, GROUND_DATA5d,
        GROUND_DATA5e, GROUND_DATA5f, GROUND_DATA5g, GROUND_DATA5h,
        GROUND_DATA6a, GROUND_DATA6b, GROUND_DATA6c, GROUND_DATA6d,
        GROUND_DATA6e, GROUND_DATA6f, GROUND_DATA6g, GROUND_DATA6h,
        GROUND_DATA7a, GROUND_DATA7b, GROUND_DATA7c, GROUND_DATA7d,
        GROUND_DATA7e, GROUND_DATA7f, GROUND_DATA7g, GROUND_DATA7h,
        GROUND_DATA8a, GROUND_DATA8b, GROUND_DATA8c, GROUND_DATA8d,
        GROUND_DATA8e, GROUND_DATA8f, GROUND_DATA8g, GROUND_DATA8h,
        AIRCRAFT_DATA1, AIRCRAFT_DATA2, AIRCRAFT_DATA3, AIRCRAFT_DATA4,
        WEATHER_DATA, GROUND_PROX, HEADING_INDICATOR, ALTIMETER_SETTING,
        NAV_OBS_SETTING, PITCH_REFERENCE
    }

}
