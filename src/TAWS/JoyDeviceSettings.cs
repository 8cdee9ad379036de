/*
 * Holds one joystick's enable flag, name, and per-axis and per-button settings, and stores them as
 * two XML files: the axis array under the given path, and the button array under the same path
 * with its extension changed to .btn. Load reads both back in that order and fills each axis's
 * integer offset from its hex text.
 */
using System;

namespace TAWS
{
    [Serializable]
    public class JoyDeviceSettings
    {
        public bool DeviceEnabled = false;

        public string DeviceName = "";

        /// <summary>
        /// These fixed sizes hold only until Load, which replaces both arrays with whatever lengths
        /// the files contain.
        /// </summary>
        public JoyAxisSettings[] AxisSettings = new JoyAxisSettings[8];
        public JoyButtonSettings[] BtnSettings= new JoyButtonSettings[32];

        /// <summary>
        /// A write failure is passed on to the caller, so unsaved settings are never taken as saved.
        /// </summary>
        public void Save(string fname)
        {
            using (System.IO.FileStream fs = System.IO.File.Create(fname))
            {
                System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(JoyAxisSettings[]),"");
                xml.Serialize(fs, this.AxisSettings);
            }

            // The button file shares the base name, so Save and Load must be given the same path
            // for the two files to pair up.
            fname = System.IO.Path.ChangeExtension(fname, ".btn");

            using (System.IO.FileStream fs = System.IO.File.Create(fname))
            {
                System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(JoyButtonSettings[]), "");
                xml.Serialize(fs, this.BtnSettings);
            }
        }

        public void Load(string fname)
        {
            // Any exception ends Load silently, so an array already read stays replaced while a
            // later one keeps its old value.
            try
            {
                using (System.IO.FileStream fs = System.IO.File.OpenRead(fname))
                {
                    System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(JoyAxisSettings[]), "");
                    this.AxisSettings = (JoyAxisSettings[])xml.Deserialize(fs);
                }

                for (int i = 0; i < this.AxisSettings.Length; i++)
                {
                    int val = 0;
                    try
                    {
                        // The offset text is read as hexadecimal, so "1A" gives 26; text that does
                        // not parse leaves 0.
                        val = Convert.ToInt32(this.AxisSettings[i].fsuipc_offset, 16);
                    }
                    catch (Exception) { }

                    this.AxisSettings[i].fsuipc_intval = val;
                }

                fname = System.IO.Path.ChangeExtension(fname, ".btn");

                using (System.IO.FileStream fs = System.IO.File.OpenRead(fname))
                {
                    System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(JoyButtonSettings[]), "");
                    this.BtnSettings = (JoyButtonSettings[])xml.Deserialize(fs);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
