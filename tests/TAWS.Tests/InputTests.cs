/*
 * Drives the running program with SDL key, mouse and window events, and with joystick state
 * written to Instrument.StickFile, then polls the program's private fields, its saved settings and
 * the real window until the expected effect shows or Instrument.Until times out. Every Instrument
 * starts its own TAWS_RMI, while Properties.Settings and GlobVars are static and shared. Tests
 * that change the saved window position or the configuration file therefore put them back at the
 * end, so the next Instrument opens at 512 by 512 with no joystick assignments.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;
using SDL2;
using Xunit;
using Scancode = SDL2.SDL.SDL_Scancode;

namespace TAWS.Tests
{
    public class InputTests
    {
        /// <summary>
        /// Asks SDL for the size of the window behind the program's private "pwin" handle, so a
        /// test sees the size actually applied, not just the one the program saved.
        /// </summary>
        static Size WindowSize(Instrument taws)
        {
            int w, h;
            SDL.SDL_GetWindowSize(taws.Get<IntPtr>("pwin"), out w, out h);
            return new Size(w, h);
        }

        /// <summary>
        /// The window starts at 60 by 60 with the bezel shown. Ctrl+B must clear both the saved
        /// setting and the program's own flag, keypad plus must grow 60 to 65, and Ctrl+X must end
        /// the main loop's thread.
        /// </summary>
        [Fact]
        public void KeysToggleTheBezelResizeTheWindowAndQuit()
        {
            Properties.Settings.Default.ST3400pos = new Rectangle(100, 100, 60, 60);
            Properties.Settings.Default.ST3400bezel = true;
            using (var taws = new Instrument())
            {
                Instrument.Keys(Scancode.SDL_SCANCODE_LCTRL, Scancode.SDL_SCANCODE_B);
                Instrument.Until(() => !Properties.Settings.Default.ST3400bezel && !taws.Get<bool>("showbezel"));
                Instrument.Keys(Scancode.SDL_SCANCODE_KP_PLUS);
                // The window manager's own resize events come after, and save the same.
                Instrument.Until(() => WindowSize(taws) == new Size(65, 65) && Properties.Settings.Default.ST3400pos == new Rectangle(100, 100, 65, 65));
                // From 65, four presses of keypad minus must leave both the window and the saved
                // rectangle at 50 by 50, with the position kept at 100, 100.
                for (int i = 0; i < 4; i++) Instrument.Keys(Scancode.SDL_SCANCODE_KP_MINUS);
                Instrument.Until(() => WindowSize(taws) == new Size(50, 50) && Properties.Settings.Default.ST3400pos == new Rectangle(100, 100, 50, 50));
                Instrument.Keys(Scancode.SDL_SCANCODE_LCTRL, Scancode.SDL_SCANCODE_X);
                Instrument.Until(() => taws.Ended);
            }
            // Puts back the full 512-pixel size for the tests that follow.
            Properties.Settings.Default.ST3400pos = new Rectangle(100, 100, 512, 512);
        }

        [Fact]
        public void HotspotsScaleWithTheWindowAndClosingTheWindowQuits()
        {
            Properties.Settings.Default.ST3400pos = new Rectangle(100, 100, 256, 256);
            using (var taws = new Instrument())
            {
                // TOPO at its 512-pixel place misses; at half of it, it hits.
                Instrument.Click(23, 186);
                // Halving 23 and 186 and rounding down gives 11 and 93, the TOPO button's place in
                // a 256-pixel window.
                Instrument.Click(11, 93);
                Instrument.Until(() => taws.Mode == "TOPO");
                // A press in the top 5% drags the window instead.
                Instrument.Click(128, 5);
                Instrument.WindowEvent(SDL.SDL_WindowEventID.SDL_WINDOWEVENT_CLOSE);
                Instrument.Until(() => taws.Ended);
                // The mode is still TOPO after the quit, so the press at y = 5 reached no button.
                Assert.Equal("TOPO", taws.Mode);
            }
            Properties.Settings.Default.ST3400pos = new Rectangle(100, 100, 512, 512);
        }

        /// <summary>
        /// Each line of the file names the joystick button for one on-screen button: the first line
        /// and the sixth are set, and the four between are empty.
        /// </summary>
        [Fact]
        public void JoystickButtonsNamedInTheConfigurationPressTheirButtons()
        {
            // Lines for the first six buttons only.
            File.WriteAllLines(Instrument.CfgFile, new[] { "J0B2", "", "", "", "", "J0B5" });
            using (var taws = new Instrument())
            {
                // Mask 4 sets bit 2, the button named on the first line, which must bring up REL.
                File.WriteAllText(Instrument.StickFile, "1 4\n");
                Instrument.Until(() => taws.Mode == "REL");
                // The release is awaited, so the next write is seen as a new press.
                File.WriteAllText(Instrument.StickFile, "1 0\n");
                Instrument.Until(() => GlobVars.GetBtn(0, 2) == 0);
                // Mask 32 is bit 5, the button named on the sixth line, which must bring up RMI.
                File.WriteAllText(Instrument.StickFile, "1 32\n");
                Instrument.Until(() => taws.Mode == "RMI");
                // Button 1 is on no line.
                File.WriteAllText(Instrument.StickFile, "1 2\n");
                Instrument.Until(() => GlobVars.GetBtn(0, 1) == 1);
                // Gives an unassigned press time to act; the mode must still be RMI afterwards.
                System.Threading.Thread.Sleep(300);
                Assert.Equal("RMI", taws.Mode);
            }
            File.Delete(Instrument.CfgFile);
        }

        [Fact]
        public void TheConfigDialogSavesTheAssignmentsAndTheProgramReloadsThem()
        {
            // With no file left over, the dialog opens with empty assignments.
            File.Delete(Instrument.CfgFile);
            using (var taws = new Instrument())
            {
                // The shortcut is sent twice, and Assert.Single below still requires exactly one
                // open dialog.
                Instrument.Keys(Scancode.SDL_SCANCODE_LCTRL, Scancode.SDL_SCANCODE_J);
                Instrument.Keys(Scancode.SDL_SCANCODE_LCTRL, Scancode.SDL_SCANCODE_J);
                Instrument.Until(() => dlgST3400cfg.Loaded);
                // Lets a second dialog appear, if one would, before the open forms are counted.
                System.Threading.Thread.Sleep(300);
                var dialogs = Application.OpenForms.OfType<dlgST3400cfg>().ToArray();
                var dialog = Assert.Single(dialogs);
                // Controls are changed, and OK is clicked, on the dialog's own thread.
                dialog.Invoke((Action)(() =>
                {
                    dialog.Controls["txtTERR"].Text = "J0B2";
                    // The spaces around the value must be trimmed away in the saved file.
                    dialog.Controls["txtRMI"].Text = " J1B5 ";
                    dialog.AcceptButton.PerformClick();
                }));
                Instrument.Until(() => !dlgST3400cfg.Loaded);
                var lines = File.ReadAllLines(Instrument.CfgFile);
                // The file holds sixteen lines, one per assignment; the first six carry the two
                // values set here.
                Assert.Equal(16, lines.Length);
                Assert.Equal(new[] { "J0B2", "", "", "", "", "J1B5" }, lines.Take(6));
                // Waits until the program has read the saved file back into its own settings
                // array.
                Instrument.Until(() => taws.Get<string[]>("settings")[5] == "J1B5");
            }
            File.Delete(Instrument.CfgFile);
        }

        [Fact]
        public void JoystickAxesAndButtonsArePolledIntoGlobVars()
        {
            using (var taws = new Instrument())
            {
                // The second line is device 1: mask 0x5 sets buttons 0 and 2, and the eight
                // numbers after it are axes 0 to 7.
                File.WriteAllText(Instrument.StickFile, "0 0\n1 0x5 0.25 -1 0 0 0 0 0 0.5\n");
                Instrument.Until(() => GlobVars.GetAxis(1, 0) == 0.25f);
                Assert.Equal(-1f, GlobVars.GetAxis(1, 1));
                // Axis 0 was awaited first; the rest are then asserted directly because the whole
                // line arrives in the same update.
                Assert.Equal(0.5f, GlobVars.GetAxis(1, 7));
                Assert.Equal(new[] { 1, 0, 1, 0 }, Enumerable.Range(0, 4).Select(b => GlobVars.GetBtn(1, b)));
            }
        }

        [Fact]
        public void DeviceSettingsComeBackFromTheirFiles()
        {
            string axis = Path.Combine(Instrument.Dir, "jdevice03.axis");
            var saved = new JoyDeviceSettings();
            // No Instrument is needed here: settings are saved to a file and read back into a new
            // object.
            saved.AxisSettings = new[] { new JoyAxisSettings { fsuipc_offset = "0BB2", AxisEnabled = true }, new JoyAxisSettings { fsuipc_offset = "none" } };
            saved.BtnSettings = new[] { new JoyButtonSettings { fsuipc_desc = "GEAR", BtnEnabled = true } };
            saved.Save(axis);
            var loaded = new JoyDeviceSettings();
            loaded.Load(axis);
            // The offset is read as hexadecimal: 0x0BB2 is 11 × 256 + 178 = 2994.
            Assert.Equal(2994, loaded.AxisSettings[0].fsuipc_intval);
            Assert.True(loaded.AxisSettings[0].AxisEnabled);
            // An offset of "none" must come back as 0.
            Assert.Equal(0, loaded.AxisSettings[1].fsuipc_intval);
            Assert.Equal("GEAR", Assert.Single(loaded.BtnSettings).fsuipc_desc);
        }
    }
}
