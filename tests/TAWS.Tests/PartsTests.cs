/*
 * Exercises parts of the program without starting it: Sound's indexed sound list, UDPPort with the
 * ListenThread it holds, and GlobVars' arithmetic and geometry helpers. The UDP test gets free
 * port numbers from the system by binding to port 0, and uses exclusive binds both to hold a port
 * and to check whether the program is holding one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Global;
using Networking;
using Xunit;

namespace TAWS.Tests
{
    public class PartsTests
    {
        /// <summary>A short silent 8 kHz mono 8-bit WAV file.</summary>
        static string Wave()
        {
            string path = Path.Combine(Instrument.Dir, "silence.wav");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size, 36 + 800, counts the rest of the header plus the 800 data bytes.
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 800); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // The format chunk is 16 bytes: PCM, one channel, 8000 samples a second, 8000
                // bytes a second, one byte per sample, 8 bits.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
                // 800 one-byte samples at 8000 a second last a tenth of a second.
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(800); w.Write(new byte[800]);
            }
            return path;
        }

        [Fact]
        public void SoundFilesArePlayedLoopedAndStoppedByTheirIndex()
        {
            // AddSound hands out consecutive indexes, so the second file gets the first index plus
            // one.
            int first = Sound.AddSound(Wave());
            Assert.Equal(first + 1, Sound.AddSound(Wave()));
            Sound.PlaySound(first);
            Sound.LoopSound(first + 1);
            Sound.StopSound(first + 1);
            // A bad index is swallowed when playing once, not when looping.
            Sound.PlaySound(first + 2);
            Assert.Throws<ArgumentOutOfRangeException>(() => Sound.LoopSound(first + 2));
        }

        /// <summary>A socket bound to the port alone, as by a program that shares no port (Mono's own sockets share theirs).</summary>
        static Socket Exclusive(int port)
        {
            // With ExclusiveAddressUse set, the bind fails while the port is held, which is how
            // the test checks it.
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true };
            s.Bind(new IPEndPoint(IPAddress.Any, port));
            return s;
        }

        [Fact]
        public void TheUdpPortSendsAndListensUntilStopped()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                int listenPort;
                // The socket is closed at once, leaving a port number the system handed out and no
                // one now holds.
                using (Socket free = Exclusive(0)) listenPort = ((IPEndPoint)free.LocalEndPoint).Port;
                var port = new UDPPort(listenPort);
                // The private listener thread is read by reflection so that its running flag can
                // be watched.
                var listener = (ListenThread)typeof(UDPPort).GetField("workthread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(port);
                port.Start();
                Instrument.Until(() => listener.ThreadRunning);
                port.SendData("127.0.0.1", "pipe=command", peerPort);
                IPEndPoint from = null;
                peer.Client.ReceiveTimeout = 5000;
                Assert.Equal("pipe=command", Encoding.ASCII.GetString(peer.Receive(ref from)));
                // The text is 20 bytes long, all of it sent to the port being listened on.
                peer.Send(Encoding.ASCII.GetBytes("alerts=%TAWSWARNING%"), 20, "127.0.0.1", listenPort);
                // A port whose number another program holds listens on nothing: stopping it is
                // harmless, and starting it fails.
                using (Socket taken = Exclusive(0))
                {
                    var busy = new UDPPort(((IPEndPoint)taken.LocalEndPoint).Port);
                    // Stopping before any start must throw nothing.
                    busy.Stop();
                    Assert.Throws<SocketException>(() => busy.Start());
                }
                port.Stop();
                Instrument.Until(() => !listener.ThreadRunning);
                // Stopping only halts the listening; the test requires the thread's exit flag to
                // stay false.
                Assert.False(listener.ThreadExit);
                // Started again, it listens on the number again.
                port.Start();
                Instrument.Until(() => listener.ThreadRunning);
                // An exclusive bind on the same number now fails, which shows the port is held
                // again.
                Assert.Throws<SocketException>(() => Exclusive(listenPort));
                port.Stop();
                Instrument.Until(() => !listener.ThreadRunning);
            }
        }

        [Fact]
        public void GlobVarsRulesHold()
        {
            // Remap clamps its input, and runs either way.
            Assert.Equal(50f, GlobVars.Remap(0.5f, 0, 1, 100, 0));
            // -3 is clamped to the input minimum 0, which maps to 100.
            Assert.Equal(100f, GlobVars.Remap(-3, 0, 1, 100, 0));
            // 9 is clamped to 1, the top of the input range, which maps to 20.
            Assert.Equal(20f, GlobVars.Remap(9, 0, 1, 10, 20));
            // Hotspots scale with the window.
            Assert.Equal(new Rectangle(6, 42, 11, 30), GlobVars.ScaleRECT(new Rectangle(12, 84, 22, 60), 0.5f, 0.5f));
            // The last two arguments are the far corner: width 0 − 1 = −1 and height 5 − 2 = 3.
            Assert.Equal(new Rectangle(1, 2, -1, 3), GlobVars.CoordsToRECT(1, 2, 0, 5));
            // Bearings are in degrees from radians, west negative.
            Assert.Equal(90, GlobVars.Bearing(0, 0, 0, GlobVars.DegToRad(1)), 6);
            Assert.Equal(-90, GlobVars.Bearing(0, 0, 0, GlobVars.DegToRad(-1)), 6);
            Assert.Equal(1852, GlobVars.ConvertNMilesToMeters(1), 0);
            // Half a degree north of 61 takes 55555.5 m, so this expects 111111 m a degree.
            Assert.Equal(61.5, GlobVars.LatitudeOffset(61, 55555.5), 6);
            GlobVars.Gear_Extension = 95;
            Assert.False(GlobVars.IsGearDown());
            GlobVars.Gear_Extension = 100;
            Assert.True(GlobVars.IsGearDown());
            // 32 is 1 << 5, so bit 5 is set; with the byte overload, bit 4 of the same value must
            // read as clear.
            Assert.True(GlobVars.IsBitSet(32, 5));
            Assert.False(GlobVars.IsBitSet((byte)32, 4));
        }
    }
}
