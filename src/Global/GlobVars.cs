/*
 * Holds process-wide state in static fields: joystick axis and button tables filled by polling
 * code and read through accessor methods, radio and GPS bearings, and flight values such as
 * position, speeds and gear extension. Alongside that state it offers stateless helpers for
 * remapping ranges, building and scaling rectangles, offsetting coordinates on a flat-earth
 * approximation, converting units, computing bearings, rotating images and testing bits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Global
{
	#region Global Variable Class
	public static class GlobVars
	{
		// License type
		public static int LicenseType = 7;

		// Joystick data
		private static float[,]	JoyAxis = new float[16, 8];
		/// <summary>
		/// Indexed [device, button] for 16 devices by 32 buttons; the polling code stores 0 or 1 in
		/// each entry.
		/// </summary>
		private static int[,]	JoyBtn = new int[16, 32];

		// ADF Bearings
		public static double ADF1_Bearing;
		public static double ADF2_Bearing;
		public static double VOR1_Bearing;
		public static double VOR2_Bearing;

		// GPS Bearing
		public static double GPS_Bearing;

		// Joystick functions
		public static void SetAxis(int dev, int axis, float value)
		{
			JoyAxis[dev, axis] = value;
		}

		public static float GetAxis(int dev, int axis)
		{
			return JoyAxis[dev, axis];
		}

		public static void SetBtn(int dev, int btn, int value)
		{
			JoyBtn[dev, btn] = value;
		}

		public static int GetBtn(int dev, int btn)
		{
			return JoyBtn[dev, btn];
		}

		// Misc. Global functions
		public static float Remap(float value, float from1, float to1, float from2, float to2)
		{
			float valOut;

			// The input is clamped into [from1, to1] first, which assumes from1 <= to1, and then
			// mapped linearly; for example Remap(5, 0, 10, 100, 0) gives 0.5 * -100 + 100 = 50.
			if (value < from1) value = from1;
			if (value > to1) value = to1;

			valOut = (value - from1) / (to1 - from1) * (to2 - from2) + from2;

			// The output clamp checks which way the target range runs, so a reversed range such as
			// 100 down to 0 still bounds the result.
			if (from2 < to2)
			{
				// Increasing range
				if (valOut < from2) valOut = from2;
				if (valOut > to2) valOut = to2;
			}
			else
			{
				// Decreasing range
				if (valOut > from2) valOut = from2;
				if (valOut < to2) valOut = to2;
			}

			return valOut;
		}

		public static Rectangle CoordsToRECT(int x1, int y1, int x2, int y2)
		{
			return new Rectangle(x1,y1, x2-x1,y2-y1);
		}

		public static Rectangle MakeRECT(int x1, int y1, int w, int h)
		{
			return new Rectangle(x1,y1, w,h);
		}

		public static Rectangle ScaleRECT(Rectangle inRECT, float xAspect, float yAspect)
		{
			// X, Y, Width and Height are each scaled separately and then rounded to integers; for
			// example (10, 10, 15, 5) scaled by 1.2 on both axes becomes (12, 12, 18, 6).
			RectangleF outRECT = new RectangleF(inRECT.X*xAspect, inRECT.Y*yAspect, inRECT.Width*xAspect, inRECT.Height*yAspect);
			return Rectangle.Round(outRECT);
		}

		#region Geographic functions
		public static double LatitudeOffset(double lat, double meters)
		{
			// Uses a flat approximation of 111111 metres per degree of latitude, so adding 1111.11
			// m adds 0.01 degrees.
			return lat + (meters/111111.0);
		}

		public static double LongitudeOffset(double lng, double lat, double meters)
		{
			// A degree of longitude shrinks with the cosine of latitude: at 60 degrees the cosine
			// is 0.5, so 1111.11 m adds 0.02 degrees, and near the poles the divisor approaches
			// zero and the offset grows without bound.
			return lng + (meters / (111111.0*Math.Cos(GlobVars.DegToRad(lat))));
		}

		/// <summary>
		/// All of these conversions use 3.2808 feet per metre; nautical miles go through 6076.12
		/// feet, so 1 NM comes to about 1852 m.
		/// </summary>
		public static double ConvertFeetToMeters(double feet)
		{
			return feet / 3.2808;
		}

		public static double ConvertMetersToFeet(double meters)
		{
			return meters * 3.2808;
		}

		public static double ConvertMilesToMeters(double miles)
		{
			return (miles * 5280.0) / 3.2808;
		}

		public static double ConvertNMilesToMeters(double nmiles)
		{
			return (nmiles * 6076.12) / 3.2808;
		}

		public static double AngleToLocation(double lat1, double long1, double lat2, double long2)
		{
			// Returns radians in the range -pi/2 to pi/2; equal longitudes give plus or minus
			// pi/2, or NaN when both differences are zero.
			return Math.Atan((lat2 - lat1) / (long2 - long1));
		}

		public static double DegToRad(double angle)
		{
			return Math.PI * angle / 180.0;
		}

		public static double RadToDeg(double angle)
		{
			return angle * (180.0 / Math.PI);
		}
		#endregion

		#region Simconnect variables and functions
		// Simconnect Variables
		public static int		AvionicsMasterSwitch = 0;
		public static int		ElectricalAvionicsBusVoltage = 0;
		public static double	Latitude = 61.168637;
		public static double	Longitude = -149.993825;
		public static double	Altitude = 0.000000;
		public static double	Ground_Alt = 0.0;
		public static double	Flap_Extension = 0;
		public static double	Gear_Extension = 0.000000;
		public static double	Vert_Speed = 0.000000;
		public static double	IAS = 0.000000;
		public static double	TAS = 0.000000;
		public static double	Heading = 0.000000;
		public static int		OnGround = 1;
		public static string	METAR_Current = "";
		

		// More simconnect functions
		public static bool IsGearDown()
		{
			// The test is strictly greater than 95, so an extension of exactly 95 reports the gear
			// as not down.
			return Gear_Extension > 95.0;
		}
		#endregion

		#region Bitmap functions
		public static Bitmap RotateImage(Bitmap bmp, float angle)
		{
			// The output keeps the source size, so corners rotated outside it are clipped, and the
			// caller owns the new bitmap and must dispose it.
			Bitmap rotatedImage = new Bitmap(bmp.Width, bmp.Height);

			using (Graphics g = Graphics.FromImage(rotatedImage))
			{
				// The rotation turns about the image centre, found with integer halving, and the
				// angle is in degrees as Graphics.RotateTransform expects.
				g.TranslateTransform(bmp.Width / 2, bmp.Height / 2);
				g.RotateTransform(angle);
				g.TranslateTransform(-bmp.Width / 2, -bmp.Height / 2);
				g.DrawImageUnscaled(bmp, new Point(0, 0));
			}

			return rotatedImage;
		}
		#endregion

		#region Other functions
		public static double Bearing(double lat1, double lon1, double lat2, double lon2)
		{
			// Initial great-circle bearing: the arguments go straight into Math.Sin and Math.Cos
			// as radians, and Atan2 yields -180 to 180 degrees after conversion.
			double y = Math.Sin(lon2 - lon1) * Math.Cos(lat2);
			double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1);
			return GlobVars.RadToDeg(Math.Atan2(y, x));
		}

		public static bool IsBitSet(byte b, int pos)
		{
			// Bit 0 is the least significant bit; for example b = 5 has bits 0 and 2 set.
			return (b & (1 << pos)) != 0;
		}

		public static bool IsBitSet(int b, int pos)
		{
			return (b & (1 << pos)) != 0;
		}

		public static double Logic_lat1 = 0.0;
		public static double Logic_lon1 = 0.0;
		public static double Logic_lat2 = 0.0;
		public static double Logic_lon2 = 0.0;
		#endregion
	}
	#endregion
}
