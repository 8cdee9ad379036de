/*
 * Opens pages through their on-screen buttons and checks what the program shows, by reading its
 * private fields and by sampling pixels of the map bitmap it draws. The simulator starts from
 * Instrument.Flight: near PANC at 2500 ft heading north, with fixed bearing inputs. Some tests
 * call the database timer's handler directly so that airports are loaded without a 15-second wait.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using Global;
using Xunit;

namespace TAWS.Tests
{
    public class PageTests
    {
        /// <summary>A pixel of the page's map bitmap, read between frames.</summary>
        static Color MapPixel(Instrument taws, int x, int y)
        {
            Color c = Color.Empty;
            // The read runs on the program's thread through Invoke, which returns after the
            // delegate has run, so c holds the pixel by then.
            taws.OnUi(() => c = taws.Get<Bitmap>("mapBMP").GetPixel(x, y));
            return c;
        }

        static void Zoom(Instrument taws, int index)
        {
            // Only presses UP, so a target below the current index leaves the zoom as it is; the
            // pause lets each press take effect before zindex is checked again.
            while (taws.Get<int>("zindex") < index) { taws.Press("UP"); System.Threading.Thread.Sleep(100); }
        }

        [Fact]
        public void TheRmiPageCyclesTheBearingSourcesAndTurnsTheNeedles()
        {
            using (var taws = new Instrument())
            {
                taws.Press("RMI");
                Instrument.Until(() => taws.Mode == "RMI");
                // At first BRG1 shows the ADF radial, 120, and BRG2 shows NAV 1, 45.
                Instrument.Until(() => taws.Get<float>("brg1_value") == 120 && taws.Get<float>("brg2_value") == 45);
                // Four presses of BRG1 go round VOR1, VOR2 and GPS and back to ADF.
                foreach (string source in new[] { "VOR1", "VOR2", "GPS", "ADF" })
                {
                    taws.Press("BRG1");
                    Instrument.Until(() => taws.Get<object>("BRG_Mode1").ToString() == source);
                }
                // A single press of BRG2 moves it from NAV 1 on to VOR2, and the needle must then
                // read NAV 2's 300.
                taws.Press("BRG2");
                Instrument.Until(() => taws.Get<object>("BRG_Mode2").ToString() == "VOR2");
                Instrument.Until(() => taws.Get<float>("brg2_value") == 300);
            }
        }

        [Fact]
        public void TheTopoPageShowsTheLongRunwayAirportsTurnedWithTheTrack()
        {
            using (var taws = new Instrument())
            {
                taws.Press("TOPO");
                Zoom(taws, 3);
                Assert.Equal("5nm", taws.Get<string[]>("zdisplays")[taws.Get<int>("zindex")]);
                // What the 15-second timer runs.
                taws.Call("tmrDBUpdate_Elapsed", null, null);
                var icao = ((IEnumerable)taws.Get<object>("airports")).Cast<object>()
                    .Select(a => (string)a.GetType().GetField("ICAO").GetValue(a)).ToArray();
                // PALH, with a 2200 ft runway, must be left out; PANC and PAMR, with longer
                // runways, stay in that order.
                Assert.Equal(new[] { "PANC", "PAMR" }, icao);
                // PAMR lies about 4.8 km north and 7.8 km east: at 37 m a pixel, right and up of the
                // aircraft when heading north, straight up ahead-left when heading east.
                Instrument.Until(() => MapPixel(taws, 468, 126).ToArgb() == Color.Cyan.ToArgb());
                Instrument.Sim("Plane Heading Degrees True", 90);
                Instrument.Until(() => MapPixel(taws, 126, 44).ToArgb() == Color.Cyan.ToArgb());
                taws.Press("BRG1");
                taws.Press("VUE");
                // BRG1 and VUE must act on the TOPO page too: the first needle is shown and view
                // mode 1 is set.
                Instrument.Until(() => taws.Get<bool>("ShowBRG1") && taws.Get<int>("viewmode") == 1);
            }
        }

        [Fact]
        public void ZoomStaysWithinOneToFortyMiles()
        {
            using (var taws = new Instrument())
            {
                // Nine presses are more than the steps available, so zindex must stop at its top
                // value of 6, which sets GMap zoom 8.
                for (int i = 0; i < 9; i++) taws.Press("UP");
                Instrument.Until(() => taws.Get<int>("zindex") == 6);
                Assert.Equal(8, taws.Get<GMap.NET.WindowsForms.GMapControl>("gmap").Zoom);
                // Nine presses down must stop at index 0, the closest view, which sets GMap zoom
                // 14.
                for (int i = 0; i < 9; i++) taws.Press("DOWN");
                Instrument.Until(() => taws.Get<int>("zindex") == 0);
                Assert.Equal(14, taws.Get<GMap.NET.WindowsForms.GMapControl>("gmap").Zoom);
            }
        }

        [Fact]
        public void TheTerrainPageColoursTheGroundAgainstTheAircraftAltitude()
        {
            using (var taws = new Instrument())
            {
                // Ground 500 ft above the aircraft around PAMR, and 200 ft below it north of the aircraft.
                Instrument.Sim("TERRAIN", "61.2035,-149.8642,61.2235,-149.8242,3000\nTERRAIN=61.175,-150.0,61.19,-149.98,2300");
                // Sim writes the value as given, so the embedded line break leaves two TERRAIN
                // lines in the state file.
                taws.Press("TERR");
                Zoom(taws, 3);
                taws.Call("tmrDBUpdate_Elapsed", null, null);
                // The tiles line up with the airport drawn at its place.
                Instrument.Until(() => MapPixel(taws, 468, 126).ToArgb() == Color.Cyan.ToArgb());
                // The box north of the aircraft is 200 ft below it and must show yellow.
                Assert.Equal(Color.Yellow.ToArgb(), MapPixel(taws, 256, 200).ToArgb());
                // Just left of PAMR, ground 500 ft above the aircraft must show orange-red.
                Assert.Equal(Color.OrangeRed.ToArgb(), MapPixel(taws, 458, 126).ToArgb());
                // South of the aircraft there is no terrain entry, and the map must stay black.
                Assert.Equal(Color.Black.ToArgb(), MapPixel(taws, 256, 400).ToArgb());
                Assert.Equal("REL", taws.Mode);
            }
        }

        [Fact]
        public void TheMenuTogglesTheFunctionsAndReturns()
        {
            using (var taws = new Instrument())
            {
                taws.Press("RMI");
                Instrument.Until(() => taws.Mode == "RMI");
                taws.Press("M");
                Instrument.Until(() => taws.Mode == "MENU");
                // On the menu these buttons switch functions instead of changing page; the first
                // four of them must end up inhibited.
                foreach (string b in new[] { "TERR", "TOPO", "TFC", "AUX", "RMI" }) taws.Press(b);
                Instrument.Until(() => taws.Get<Array>("fmodes").Cast<object>().Take(4).All(m => m.ToString() == "INH"));
                Assert.Equal("MENU", taws.Mode);
                // Leaving the menu returns to the page it was opened from.
                taws.Press("M");
                Instrument.Until(() => taws.Mode == "RMI");
                taws.Press("M");
                // From the menu, BRG2 must open the TEST page.
                taws.Press("BRG2");
                Instrument.Until(() => taws.Mode == "TEST");
            }
        }
    }
}
