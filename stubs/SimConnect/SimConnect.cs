// Stand-in for the simulator's managed client (LockheedMartin.Prepar3D.SimConnect). The simulator
// is a host program and isn't rebuilt: its state is a text file named by the environment variable
// SIMCONNECT_STATE, read at each request, so a user flies by editing it.
//   Name=value      a simulation variable, named as the AddToDataDefinition calls name it (any
//                   case), its value already in the units asked for
//   METAR=...       the weather observation
//   TERRAIN=lat1,lon1,lat2,lon2,feet   a box of ground; a point's ground is the highest box
//                   that holds it, else 0 ft
// No file: the constructor throws, as when no simulator runs. File gone after connecting: a Quit
// is delivered. Replies are queued and the window handed to the constructor is sent the user
// message, whose handler calls ReceiveMessage, which raises the events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace LockheedMartin.Prepar3D.SimConnect
{
	public enum SIMCONNECT_DATATYPE { INT32 = 1, FLOAT64 = 4 }
	public enum SIMCONNECT_SIMOBJECT_TYPE { USER }
	public enum SIMCONNECT_GROUND_INFO_LATLON_FORMAT { DEGREES = 1 }
	public enum SIMCONNECT_GROUND_INFO_ALT_FORMAT { FEET = 1 }
	public enum SIMCONNECT_GROUND_INFO_SOURCE_FLAG { }
	public enum SIMCONNECT_DATA_SET_FLAG { DEFAULT }

	public class SIMCONNECT_RECV { }
	public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV { }
	public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV { }

	public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
	{
		public uint dwRequestID;
		public object[] dwData;
	}

	public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV_SIMOBJECT_DATA { }

	public class SIMCONNECT_RECV_GROUND_INFO : SIMCONNECT_RECV
	{
		public uint dwRequestID;
		public object[] rgData;
	}

	public class SIMCONNECT_RECV_WEATHER_OBSERVATION : SIMCONNECT_RECV
	{
		public uint dwRequestID;
		public string szMetar;
	}

	public struct SIMCONNECT_DATA_GROUND_INFO
	{
		public double fAlt;
	}

	public struct SIMCONNECT_DATA_LATLONALT
	{
		public double Latitude;
		public double Longitude;
		public double Altitude;
	}

	public class SimConnect : IDisposable
	{
		public const uint SIMCONNECT_UNUSED = 0xFFFFFFFF;
		public const string StateVariable = "SIMCONNECT_STATE";

		public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);
		public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);
		public delegate void RecvExceptionEventHandler(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data);
		public delegate void RecvWeatherObservationEventHandler(SimConnect sender, SIMCONNECT_RECV_WEATHER_OBSERVATION data);
		public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);
		public delegate void RecvSimobjectDataEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data);
		public delegate void RecvGroundInfoEventHandler(SimConnect sender, SIMCONNECT_RECV_GROUND_INFO data);

		public event RecvOpenEventHandler OnRecvOpen;
		public event RecvQuitEventHandler OnRecvQuit;
		public event RecvExceptionEventHandler OnRecvException;
		public event RecvWeatherObservationEventHandler OnRecvWeatherObservation;
		public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;
		public event RecvSimobjectDataEventHandler OnRecvSimobjectData;
		public event RecvGroundInfoEventHandler OnRecvGroundInfo;

		readonly string path;
		readonly Control window;
		readonly Message message;
		readonly Queue<SIMCONNECT_RECV> replies = new Queue<SIMCONNECT_RECV>();
		readonly Dictionary<int, List<string>> datums = new Dictionary<int, List<string>>();
		readonly Dictionary<int, Type> structs = new Dictionary<int, Type>();
		static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
		bool quit;

		public SimConnect(string szName, IntPtr hWnd, uint UserEventWin32, WaitHandle hEventHandle, uint ConfigIndex)
		{
			path = Environment.GetEnvironmentVariable(StateVariable);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				throw new COMException("No simulator is running", unchecked((int)0x80004005));
			window = Control.FromHandle(hWnd);
			message = Message.Create(hWnd, (int)UserEventWin32, IntPtr.Zero, IntPtr.Zero);
			Reply(new SIMCONNECT_RECV_OPEN());
		}

		void Reply(SIMCONNECT_RECV reply)
		{
			lock (replies)
			{
				replies.Enqueue(reply);
				// A message is already on its way when the queue held something.
				if (replies.Count > 1) return;
			}
			window.BeginInvoke((MethodInvoker)delegate { wndProc.Invoke(window, new object[] { message }); });
		}

		public void ReceiveMessage()
		{
			while (true)
			{
				SIMCONNECT_RECV r;
				lock (replies)
				{
					if (replies.Count == 0) return;
					r = replies.Dequeue();
				}
				if (r is SIMCONNECT_RECV_OPEN) OnRecvOpen?.Invoke(this, (SIMCONNECT_RECV_OPEN)r);
				else if (r is SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE) OnRecvSimobjectDataBytype?.Invoke(this, (SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE)r);
				else if (r is SIMCONNECT_RECV_GROUND_INFO) OnRecvGroundInfo?.Invoke(this, (SIMCONNECT_RECV_GROUND_INFO)r);
				else if (r is SIMCONNECT_RECV_WEATHER_OBSERVATION) OnRecvWeatherObservation?.Invoke(this, (SIMCONNECT_RECV_WEATHER_OBSERVATION)r);
				else OnRecvQuit?.Invoke(this, r);
			}
		}

		/// <summary>The state file's lines, or null (and a Quit, once) when it is gone.</summary>
		string[] ReadLines()
		{
			if (File.Exists(path)) return File.ReadAllLines(path);
			if (!quit) Reply(new SIMCONNECT_RECV());
			quit = true;
			return null;
		}

		/// <summary>Whether a line is the Name=value line of this name.</summary>
		static bool Names(string line, string name)
		{
			int eq = line.IndexOf('=');
			return eq > 0 && string.Equals(line.Substring(0, eq).Trim(), name, StringComparison.OrdinalIgnoreCase);
		}

		static string Value(string[] lines, string name)
		{
			string line = lines.FirstOrDefault(l => Names(l, name));
			return line == null ? null : line.Substring(line.IndexOf('=') + 1).Trim();
		}

		/// <summary>Writes each Name=value pair over its line, or adds the line.</summary>
		void Write(params string[] pairs)
		{
			string[] lines = ReadLines();
			if (lines == null) return;
			List<string> output = lines.ToList();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				int at = output.FindIndex(l => Names(l, pairs[i]));
				string line = pairs[i] + "=" + pairs[i + 1];
				if (at < 0) output.Add(line); else output[at] = line;
			}
			File.WriteAllLines(path, output);
		}

		static FieldInfo[] Fields(Type t)
		{
			return t.GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(f => f.MetadataToken).ToArray();
		}

		List<string> Datums(Enum defineID)
		{
			int id = Convert.ToInt32(defineID);
			if (!datums.ContainsKey(id)) datums[id] = new List<string>();
			return datums[id];
		}

		public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
		{
			Datums(DefineID).Add(DatumName);
		}

		public void RegisterDataDefineStruct<T>(Enum dwID)
		{
			structs[Convert.ToInt32(dwID)] = typeof(T);
		}

		public void RequestDataOnSimObjectType(Enum RequestID, Enum DefineID, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
		{
			string[] lines = ReadLines();
			if (lines == null) return;
			Type t = structs[Convert.ToInt32(DefineID)];
			object data = Activator.CreateInstance(t);
			FieldInfo[] fields = Fields(t);
			List<string> names = Datums(DefineID);
			for (int i = 0; i < fields.Length && i < names.Count; i++)
			{
				string v = Value(lines, names[i]) ?? "0";
				fields[i].SetValue(data, fields[i].FieldType == typeof(string) ? v
					: Convert.ChangeType(double.Parse(v, CultureInfo.InvariantCulture), fields[i].FieldType));
			}
			Reply(new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE { dwRequestID = Convert.ToUInt32(RequestID), dwData = new object[] { data } });
		}

		public void SetDataOnSimObject(Enum DefineID, uint ObjectID, SIMCONNECT_DATA_SET_FLAG Flags, object pDataSet)
		{
			FieldInfo[] fields = Fields(pDataSet.GetType());
			List<string> names = Datums(DefineID);
			List<string> pairs = new List<string>();
			for (int i = 0; i < fields.Length && i < names.Count; i++)
			{
				pairs.Add(names[i]);
				pairs.Add(Convert.ToString(fields[i].GetValue(pDataSet), CultureInfo.InvariantCulture));
			}
			Write(pairs.ToArray());
		}

		/// <summary>The TERRAIN boxes: lat1, lon1, lat2, lon2, feet.</summary>
		static double[][] Terrain(string[] lines)
		{
			return lines.Where(l => Names(l, "TERRAIN"))
				.Select(l => l.Substring(l.IndexOf('=') + 1).Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray())
				.ToArray();
		}

		/// <summary>The ground in feet at a point: the highest TERRAIN box that holds it, else 0.</summary>
		static double Ground(double[][] boxes, double lat, double lon)
		{
			double ground = 0;
			foreach (double[] b in boxes)
			{
				if (lat >= Math.Min(b[0], b[2]) && lat <= Math.Max(b[0], b[2])
					&& lon >= Math.Min(b[1], b[3]) && lon <= Math.Max(b[1], b[3]))
					ground = Math.Max(ground, b[4]);
			}
			return ground;
		}

		/// <summary>Answers width x height points, row-major, from the first corner to the second, in degrees and feet.</summary>
		public void RequestGroundInfo(Enum RequestID, double minLat, double minLon, double minAlt, double maxLat, double maxLon, double maxAlt,
			uint dwGridWidth, uint dwGridHeight, SIMCONNECT_GROUND_INFO_LATLON_FORMAT eLatLonFormat,
			SIMCONNECT_GROUND_INFO_ALT_FORMAT eAltFormat, SIMCONNECT_GROUND_INFO_SOURCE_FLAG eSourceFlags)
		{
			string[] lines = ReadLines();
			if (lines == null) return;
			double[][] boxes = Terrain(lines);
			object[] data = new object[dwGridWidth * dwGridHeight];
			for (int r = 0; r < dwGridHeight; r++)
				for (int c = 0; c < dwGridWidth; c++)
				{
					double lat = minLat + (maxLat - minLat) * r / (dwGridHeight - 1);
					double lon = minLon + (maxLon - minLon) * c / (dwGridWidth - 1);
					data[r * dwGridWidth + c] = new SIMCONNECT_DATA_GROUND_INFO { fAlt = Ground(boxes, lat, lon) };
				}
			Reply(new SIMCONNECT_RECV_GROUND_INFO { dwRequestID = Convert.ToUInt32(RequestID), rgData = data });
		}

		public void WeatherSetModeGlobal()
		{
			Write("WEATHER MODE", "GLOBAL");
		}

		public void WeatherSetModeTheme(string szThemeName)
		{
			Write("WEATHER MODE", "THEME " + szThemeName);
		}

		public void WeatherSetObservation(uint Seconds, string szMETAR)
		{
			Write("METAR", szMETAR);
		}

		public void WeatherRequestObservationAtNearestStation(Enum RequestID, float lat, float lon)
		{
			string[] lines = ReadLines();
			if (lines == null) return;
			Reply(new SIMCONNECT_RECV_WEATHER_OBSERVATION { dwRequestID = Convert.ToUInt32(RequestID), szMetar = Value(lines, "METAR") ?? "" });
		}

		public void Dispose()
		{
		}
	}
}
