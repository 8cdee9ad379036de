/*
 * Holds joystick axis and button settings as public fields with defaults, so the XML serializer
 * can save and load them; members marked XmlIgnore are left out.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Speech.Synthesis;
using Microsoft.Win32;

namespace TAWS
{
    [Serializable]
    public class JoyAxisSettings
    {
        [XmlIgnore]
        public const string UNASSIGNED = "-Unassigned-";
        public bool AxisEnabled = false;
        public float max = 16384;
        public float min = 0;
        /// <summary>
        /// This value is not saved for axes, unlike the button field of the same name.
        /// </summary>
        [XmlIgnore]
        public int fsuipc_intval;
        public float calmax = 1023;
        public float calmin = 0;
        /// <summary>
        /// Starts as the UNASSIGNED marker text until an offset is chosen.
        /// </summary>
        public string fsuipc_offset = UNASSIGNED;
        public string desc = "";
        public string DeviceName = "";
    }

    [Serializable]
    public class JoyButtonSettings
    {
        [XmlIgnore]
        public const string UNASSIGNED = "-Unassigned-";
        public bool BtnEnabled = false;
        public string fsuipc_desc = UNASSIGNED;
        public int fsuipc_intval;
        public string desc = "";
        public int offset_size;
        public bool istoggle = false;
    }
}
