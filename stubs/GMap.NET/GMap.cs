// Replacement for GMap.NET: the members TAWS calls, in the namespaces it names. The projection is
// real (Web Mercator, 256-pixel tiles at 2^Zoom, turned by -Bearing about the control's centre);
// map tiles come from a provider's server that can't be had, so the control paints its plain
// background.
using System;
using System.Windows.Forms;

namespace GMap.NET
{
	public struct PointLatLng
	{
		public double Lat;
		public double Lng;

		public PointLatLng(double lat, double lng)
		{
			Lat = lat;
			Lng = lng;
		}
	}

	public struct GPoint
	{
		public long X;
		public long Y;

		public GPoint(long x, long y)
		{
			X = x;
			Y = y;
		}
	}

	public enum AccessMode { ServerOnly, ServerAndCache, CacheOnly }

	public class GMaps
	{
		public AccessMode Mode = AccessMode.ServerAndCache;
	}

	public class Singleton<T> where T : new()
	{
		public static readonly T Instance = new T();
	}
}

namespace GMap.NET.MapProviders
{
	public abstract class GMapProvider
	{
	}

	public class GoogleTerrainMapProvider : GMapProvider
	{
		public static readonly GoogleTerrainMapProvider Instance = new GoogleTerrainMapProvider();
	}
}

namespace GMap.NET.WindowsForms
{
	public class GMapControl : UserControl
	{
		const double TileSize = 256;

		public GMap.NET.MapProviders.GMapProvider MapProvider;
		public int MinZoom;
		public int MaxZoom;
		public double Zoom;
		public PointLatLng Position;
		public float Bearing;
		public bool MarkersEnabled;
		public bool PolygonsEnabled;
		public bool RoutesEnabled;
		public bool ShowTileGridLines;
		public bool NegativeMode;
		public bool ShowCenter;

		/// <summary>World pixel of a point at the current zoom (Web Mercator).</summary>
		void ToWorld(PointLatLng p, out double x, out double y)
		{
			double size = TileSize * Math.Pow(2, Zoom);
			double sinLat = Math.Sin(p.Lat * Math.PI / 180);
			x = (p.Lng + 180) / 360 * size;
			y = (0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI)) * size;
		}

		public GPoint FromLatLngToLocal(PointLatLng point)
		{
			double px, py, cx, cy;
			ToWorld(point, out px, out py);
			ToWorld(Position, out cx, out cy);
			double a = -Bearing * Math.PI / 180;
			double dx = px - cx, dy = py - cy;
			double x = dx * Math.Cos(a) - dy * Math.Sin(a) + Width / 2.0;
			double y = dx * Math.Sin(a) + dy * Math.Cos(a) + Height / 2.0;
			return new GPoint((long)Math.Round(x), (long)Math.Round(y));
		}

		public PointLatLng FromLocalToLatLng(int x, int y)
		{
			double cx, cy;
			ToWorld(Position, out cx, out cy);
			double a = Bearing * Math.PI / 180;
			double dx = x - Width / 2.0, dy = y - Height / 2.0;
			double size = TileSize * Math.Pow(2, Zoom);
			double wx = dx * Math.Cos(a) - dy * Math.Sin(a) + cx;
			double wy = dx * Math.Sin(a) + dy * Math.Cos(a) + cy;
			double lng = wx / size * 360 - 180;
			double lat = 90 - 360 * Math.Atan(Math.Exp((wy / size - 0.5) * 2 * Math.PI)) / Math.PI;
			return new PointLatLng(lat, lng);
		}
	}
}
