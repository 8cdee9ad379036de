/*
 * Checks spoken callouts, terrain warnings and UDP alert packets while the simulator state is
 * changed with Instrument.Sim. Speech is observed through standard output, where each prompt shows
 * up as a "SPEAK male:" or "SPEAK female:" line. Alerts are received on a loopback socket whose
 * port replaces the saved alert port for the length of the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Global;
using Xunit;

namespace TAWS.Tests
{
    public class LogicTests
    {
        /// <summary>The lines written to standard output while an action runs and for a while after.</summary>
        static string Output(Action a, Func<string, bool> until)
        {
            // Keeps the current writer so that the finally block can restore it, whether the
            // action or the wait throws.
            TextWriter console = Console.Out;
            var sw = new StringWriter();
            TextWriter synced = TextWriter.Synchronized(sw);
            // Speech lines are written from another thread, so the captured text is read under a
            // lock on the same wrapper that does the writing.
            Func<string> text = () => { lock (synced) return sw.ToString(); };
            Console.SetOut(synced);
            try
            {
                // The action runs after output is redirected, so lines it sets off at once are
                // captured as well.
                a();
                Instrument.Until(() => until(text()), 20000);
                return text();
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// Climbing to 3500 ft arms the callout (fstatus becomes INFLIGHT); descending from there
        /// to 450 ft crosses 500 ft and must bring the male "Five Hundred" callout.
        /// </summary>
        [Fact]
        public void CallsFiveHundredWhenDescendingThroughItAfterClimbingAboveThreeThousand()
        {
            using (var taws = new Instrument())
            {
                Instrument.Sim("Plane Altitude", 3500);
                Instrument.Until(() => taws.Get<object>("fstatus").ToString() == "INFLIGHT");
                string said = Output(() => Instrument.Sim("Plane Altitude", 450), s => s.Contains("Five Hundred"));
                Assert.Contains("SPEAK male: Five Hundred", said);
            }
        }

        [Fact]
        public void TerrainAheadInFlightGivesCautionAndTheTerrainPage()
        {
            using (var taws = new Instrument())
            {
                Instrument.Sim("Plane Altitude", 3500);
                Instrument.Until(() => taws.Get<object>("fstatus").ToString() == "INFLIGHT");
                // TAWS INH keeps the page and silences the callouts; the probe still warns.
                taws.Press("M");
                taws.Press("AUX");
                taws.Press("M");
                Instrument.Until(() => taws.Mode == "TEST");
                // A condition that always holds stops the wait at once, so this captures exactly
                // what is printed during the action, including its 2.5-second pause.
                string quiet = Output(() =>
                {
                    Instrument.Sim("TERRAIN", "61.175,-150.0,61.18,-149.98,3300");
                    Instrument.Until(() => taws.Get<object>("warning_msg").ToString() == "CAUTION_TERRAIN");
                    // Gives any callout time to reach the output before the capture ends.
                    Thread.Sleep(2500);
                }, s => true);
                Assert.DoesNotContain("SPEAK", quiet);
                Assert.Equal("TEST", taws.Mode);
                taws.Press("M");
                taws.Press("AUX");
                // Pressing M, AUX, M again turns TAWS back on, and the terrain still ahead must
                // now be spoken as "Pull Up".
                string said = Output(() => taws.Press("M"), s => s.Contains("Pull Up"));
                Instrument.Until(() => taws.Mode == "REL");
                // Ground behind the aircraft, or well below it, gives no warning.
                Instrument.Sim("TERRAIN", "61.16,-150.0,61.165,-149.98,3300");
                Instrument.Until(() => taws.Get<object>("warning_msg").ToString() == "NO_WARNING");
                // Ground rising well above the aircraft ahead warns too.
                Instrument.Sim("TERRAIN", "61.175,-150.0,61.18,-149.98,9000");
                Instrument.Until(() => taws.Get<object>("warning_msg").ToString() == "CAUTION_TERRAIN");
            }
        }

        [Fact]
        public void AlertsGoToTheAlertAddressEachSecond()
        {
            using (var taws = new Instrument())
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The saved port is kept so that the finally block can put it back for later
                // tests.
                int port = Properties.Settings.Default.AlertPort;
                Properties.Settings.Default.AlertPort = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                // A receive with nothing arriving for 5 seconds throws, which fails the test.
                listener.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                Func<string> receive = () => Encoding.ASCII.GetString(listener.Receive(ref from));
                try
                {
                    Assert.Equal("%GPWSFLAPACTIVE%", receive());
                    // Sinking before the climb past 3000 ft: Don't Sink, and the CAUTION token.
                    Instrument.Sim("Plane Altitude", 2000);
                    // Up to eight packets are read, so the caution must come within that many
                    // sends.
                    Assert.Contains("%TAWSCAUTION%", Enumerable.Range(0, 8).Select(i => receive()));
                    Instrument.Sim("Plane Altitude", 3500);
                    Instrument.Sim("TERRAIN", "61.175,-150.0,61.18,-149.98,3300");
                    // The climb arms the terrain check and the box just ahead at 3300 ft must turn
                    // the alert into a warning within 24 packets.
                    Assert.Contains("%TAWSWARNING%", Enumerable.Range(0, 24).Select(i => receive()));
                    taws.Press("M");
                    taws.Press("TOPO");
                    // Leaving the warning page for TOPO must report the flap override within six
                    // packets.
                    Assert.Contains("%GPWSFLAPOVRD%", Enumerable.Range(0, 6).Select(i => receive()));
                }
                finally
                {
                    Properties.Settings.Default.AlertPort = port;
                }
            }
        }

        [Fact]
        public void CalloutsAreSpokenInTurnInTheVoiceAsked()
        {
            // Calls Sound directly with no Instrument running; the three prompts must come out in
            // the order queued, each in its own voice.
            string said = Output(() =>
            {
                Sound.SpeakAsMale("Don't Sink");
                Sound.SpeakAsFemale("Glideslope");
                Sound.SpeakAsMale("Pull Up");
            }, s => s.Contains("Pull Up"));
            Assert.Equal(new[] { "SPEAK male: Don't Sink", "SPEAK female: Glideslope", "SPEAK male: Pull Up" },
                said.Split('\n').Where(l => l.StartsWith("SPEAK")).ToArray());
        }
    }
}
