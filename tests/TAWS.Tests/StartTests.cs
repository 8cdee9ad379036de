/*
 * Checks start-up behaviour: the window placement and bezel flag taken from saved settings, the
 * demo timer ending the program, and the nav database cycle labels on the test page.
 */
using System;
using System.Drawing;
using SDL2;
using Xunit;

namespace TAWS.Tests
{
    public class StartTests
    {
        [Fact]
        public void OpensTheBorderlessWindowAtTheSavedPlaceWithTheSavedBezel()
        {
            // The settings must be stored before the Instrument is built, because the window is
            // opened from them at start-up.
            Properties.Settings.Default.ST3400pos = new Rectangle(140, 120, 400, 400);
            Properties.Settings.Default.ST3400bezel = false;
            using (var taws = new Instrument())
            {
                IntPtr win = taws.Get<IntPtr>("pwin");
                int x, y, w, h;
                SDL.SDL_GetWindowPosition(win, out x, out y);
                SDL.SDL_GetWindowSize(win, out w, out h);
                Assert.Equal(new Rectangle(140, 120, 400, 400), new Rectangle(x, y, w, h));
                Assert.NotEqual(0u, SDL.SDL_GetWindowFlags(win) & (uint)SDL.SDL_WindowFlags.SDL_WINDOW_BORDERLESS);
                Assert.False(taws.Get<bool>("showbezel"));
            }
        }

        [Fact]
        public void RunsInDemoModeUntilTheTimeLimitEndsIt()
        {
            using (var taws = new Instrument())
            {
                // The DEMO box was answered; each tick of the DEMO timer is a minute.
                Assert.True(taws.Get<System.Windows.Forms.Timer>("tmrDEMO").Enabled);
                // Ten ticks leave the program running.
                taws.OnUi(() => { for (int i = 0; i < 10; i++) taws.Call("tmrDEMO_Tick", null, EventArgs.Empty); });
                Assert.True(TAWS_RMI.running);
                // The eleventh tick is posted with BeginInvoke rather than run through OnUi, so
                // the test is free to answer the LICENSE box it raises; only then does the
                // instrument end.
                taws.Get<System.Windows.Forms.Form>("SCH").BeginInvoke((Action)(() => taws.Call("tmrDEMO_Tick", null, EventArgs.Empty)));
                Instrument.Answer("LICENSE");
                Instrument.Until(() => taws.Ended);
            }
        }

        [Fact]
        public void TheTestPageShowsTheNavDatabaseCycle()
        {
            using (var taws = new Instrument())
            {
                Assert.Equal("TEST", taws.Mode);
                // The labels are read as whole strings, so the expected values include their text
                // prefixes.
                Assert.Equal("Cycle Start 2026-12-24", taws.Get<string>("AIRAC_Start"));
                Assert.Equal("Cycle End 2027-01-21", taws.Get<string>("AIRAC_End"));
                Assert.Equal("AIRAC Cycle 2613", taws.Get<string>("AIRAC_Cycle"));
            }
        }
    }
}
