/*
 * Drives the instrument against a simulator state file to check connection handling, avionics
 * power gating, per-frame aircraft data, and the weather and setting writes made through the
 * SimConnect helper. Each test builds an Instrument and disposes it. Tests edit the sim file or
 * push values with Sim, then poll with Until for the shared GlobVars state to change. The last
 * test calls the helper's formatting methods directly, without an instrument.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Global;
using Xunit;
using SCH = SimConnectHelper.SimConnectHelper;

namespace TAWS.Tests
{
    public class SimulatorTests
    {
        [Fact]
        public void RetriesUntilTheSimulatorRunsAndReconnectsAfterItQuits()
        {
            using (var taws = new Instrument(null))
            {
                // The instrument starts with no flight lines, so it must still be unconnected
                // after the wait; the flight is written only on the next line.
                Thread.Sleep(2500);
                Assert.False(SCH.IsConnected);
                File.WriteAllLines(Instrument.SimFile, Instrument.Flight);
                Instrument.Until(() => SCH.IsConnected && GlobVars.AvionicsMasterSwitch == 1);
                // Renaming the state file away makes the simulator look as if it quit, and
                // renaming it back makes it reappear.
                File.Move(Instrument.SimFile, Instrument.SimFile + ".off");
                // Avionics stay on, so the page shows WAITING FOR SIMULATOR.
                Instrument.Until(() => !SCH.IsConnected);
                // The avionics switch value read before the drop is kept while disconnected.
                Assert.Equal(1, GlobVars.AvionicsMasterSwitch);
                File.Move(Instrument.SimFile + ".off", Instrument.SimFile);
                Instrument.Until(() => SCH.IsConnected);
            }
        }

        [Fact]
        public void WithoutAvionicsPowerTheScreenStaysInTestMode()
        {
            // Makes a copy of the flight with the avionics bus unpowered, so the instrument starts
            // without power.
            var dark = Instrument.Flight.Select(l => l.Replace("ELECTRICAL AVIONICS BUS VOLTAGE=28", "ELECTRICAL AVIONICS BUS VOLTAGE=0")).ToArray();
            using (var taws = new Instrument(dark))
            {
                // Without bus voltage, pressing RMI must leave the screen in TEST.
                taws.Press("RMI");
                Thread.Sleep(1000);
                Assert.Equal("TEST", taws.Mode);
                Instrument.Sim("ELECTRICAL AVIONICS BUS VOLTAGE", 28);
                Instrument.Until(() => GlobVars.ElectricalAvionicsBusVoltage == 28);
                taws.Press("RMI");
                Instrument.Until(() => taws.Mode == "RMI");
                // Turning the master switch off returns the screen to TEST even with bus voltage
                // present.
                Instrument.Sim("AVIONICS MASTER SWITCH", 0);
                Instrument.Until(() => taws.Mode == "TEST");
            }
        }

        [Fact]
        public void AircraftDataArrivesEveryFrame()
        {
            using (var taws = new Instrument())
            {
                // The values pushed here are not read back as given: ground altitude 100 reads
                // 328, and heading 359.7 reads 359, so it is not rounded up to 360.
                Instrument.Sim("Ground Altitude", 100);
                Instrument.Sim("FLAPS HANDLE PERCENT", 25);
                Instrument.Sim("Plane Heading Degrees True", 359.7);
                Instrument.Until(() => GlobVars.Heading == 359);
                // These values come from the stock flight, not from the pushes above.
                Assert.Equal(61.17, GlobVars.Latitude);
                Assert.Equal(-149.99, GlobVars.Longitude);
                Assert.Equal(328, GlobVars.Ground_Alt);
                Assert.Equal(0, GlobVars.OnGround);
                Assert.Equal(25, GlobVars.Flap_Extension);
                Assert.Equal(120, GlobVars.ADF1_Bearing);
                Assert.Equal(300, GlobVars.VOR2_Bearing);
                Assert.Equal(200, GlobVars.GPS_Bearing);
            }
        }

        [Fact]
        public void WeatherIsSetInTheSimulatorAndReadBack()
        {
            using (var taws = new Instrument())
            {
                var sch = taws.Get<SCH>("SCH");
                // Ground altitude 232 reads back as 761, which is the figure the visibility group
                // below carries.
                Instrument.Sim("Ground Altitude", 232);
                Instrument.Until(() => GlobVars.Ground_Alt == 761);
                GlobVars.METAR_Current = "GLOB 290912 06013KT 10SM&B0000 CB 13/11 A3001";
                // The timestamp is taken before and after the call, so the check still passes if
                // the minute rolls over in between.
                string before = DateTime.UtcNow.ToString("ddHHmm");
                taws.OnUi(() => sch.SetWind(270, 15, 25, 7920));
                string after = DateTime.UtcNow.ToString("ddHHmm");
                string metar = File.ReadAllLines(Instrument.SimFile).Last(l => l.StartsWith("METAR="));
                // The visibility follows the wind: 7920 ft is 1 SM, over ground at 761 ft.
                Assert.Matches(@"^METAR=GLOB \d{6} 27015G25KT 1SM&B0761 CB 13/11 A3001\s*$", metar);
                // The day-time group runs on the 24-hour clock.
                Assert.Contains(metar.Substring(11, 6), new[] { before, after });
                // The %VIS% token is replaced by the visibility for 2640 ft, and the request reads
                // it back as 3/4SM&B0761 in METAR_Current.
                taws.OnUi(() => sch.SetWeatherAndVisibility("GLOB 141200 27010KT %VIS% A2992", 2640));
                taws.OnUi(() => sch.RequestWeatherData());
                Instrument.Until(() => GlobVars.METAR_Current == "GLOB 141200 27010KT 3/4SM&B0761 A2992");
                // The theme name is written as a path under weather/themes.
                taws.OnUi(() => sch.SetWeatherTheme("storm"));
                Assert.Contains("WEATHER MODE=THEME weather/themes/storm", File.ReadAllLines(Instrument.SimFile));
            }
        }

        [Fact]
        public void AircraftSettingsLandInTheSimulator()
        {
            using (var taws = new Instrument())
            {
                var sch = taws.Get<SCH>("SCH");
                // All three setters run in one OnUi call; the file must then hold each value as
                // given, with 123.5 not rounded.
                taws.OnUi(() => { sch.SetHeadingBug(123.5); sch.SetNAV_OBS(45); sch.SetBaroAlt(29.92); });
                var state = File.ReadAllLines(Instrument.SimFile);
                Assert.Contains("AUTOPILOT HEADING LOCK DIR=123.5", state);
                Assert.Contains("NAV OBS:1=45", state);
                Assert.Contains("KOHLSMAN SETTING HG=29.92", state);
            }
        }

        [Fact]
        public void VisibilityIsWrittenInStatuteMilesWithTheGroundAltitude()
        {
            // Used without an instrument, so the ground altitude that goes into the visibility
            // group is set by hand and padded to four digits.
            var sch = new SCH();
            GlobVars.Ground_Alt = 761;
            Assert.Equal("1SM&B0761", sch.GetVisibilitySetting(7920));
            Assert.Equal("1/8SM&B0761", sch.GetVisibilitySetting(264));
            // A distance of zero gives no mile figure, only the SM unit and the ground group.
            Assert.Equal("SM&B0761", sch.GetVisibilitySetting(0));
            Assert.Equal("3/4", sch.EstimateFraction(0.5f));
            Assert.Equal("1", sch.EstimateFraction(0.8f));
            GlobVars.METAR_Current = "PANC";
            // With a METAR holding only the station, the wind text comes back unchanged.
            Assert.Equal("27015G25KT ", sch.InsertWindToMETAR("27015G25KT "));
        }
    }
}
