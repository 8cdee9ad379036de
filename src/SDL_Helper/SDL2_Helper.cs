using SDL2;
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;

namespace SDL_Helper
{
	internal static class SDL2_Helper
	{
		const short SWP_NOMOVE = 0X2;
		const short SWP_NOSIZE = 1;
		const short SWP_NOZORDER = 0X4;
		const int SWP_SHOWWINDOW = 0x0040;
		const int SWP_NOREPOSITION = 0x0200;

		// CopyMemory is a macro over kernel32's RtlMoveMemory export, not an export of its own.
		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
		public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter,
    int x, int Y, int cx, int cy, int wFlags);

		///<summary>Loads a .NET Bitmap into an SDL Texture.</summary>
		///<param name="inBMP">The .NET Bitmap object to copy</param>
		///<param name="SDL_Renderer">The renderer to create the Texture</param>
		///<returns>Returns the newly created texture.</returns>
		public static IntPtr CSBitmapToSDLTexture(Bitmap inBMP, IntPtr SDL_Renderer)
		{
			Rectangle irect = new System.Drawing.Rectangle(0, 0, inBMP.Width, inBMP.Height);

			// The masks give a 32-bit ARGB layout, which on little-endian Windows matches the byte
			// order of Format32bppArgb, so the pixels can be copied raw.
			IntPtr PSurface = SDL.SDL_CreateRGBSurface(0, inBMP.Width, inBMP.Height, 32, 0x00FF0000, 0x0000FF00, 0x000000FF, 0xFF000000);

			SDL.SDL_Surface surface;

			if (SDL.SDL_LockSurface(PSurface) == 0)
			{
				surface = GetSurface(PSurface);
				BitmapData bmpData = inBMP.LockBits(irect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

				// Copies Stride times Height bytes; this assumes the bitmap stride equals the
				// surface pitch, which holds when both are Width times 4 with no row padding.
				CopyMemory(surface.pixels, bmpData.Scan0, (uint)(bmpData.Stride * bmpData.Height));

				// The surface must be unlocked before creating the texture from it; SDL copies the
				// pixels, so the surface can be freed right after.
				SDL.SDL_UnlockSurface(PSurface);
				inBMP.UnlockBits(bmpData);
				IntPtr ptext = SDL.SDL_CreateTextureFromSurface(SDL_Renderer, PSurface);
				SDL.SDL_FreeSurface(PSurface);

				return ptext;
			}
			else SDL.SDL_FreeSurface(PSurface);

			// Returns IntPtr.Zero when the surface could not be locked; callers must check before
			// rendering.
			return IntPtr.Zero;
		}

		/// <summary>
		/// Copies the surface header into a managed struct; the pixels pointer inside stays valid
		/// only while the surface lives.
		/// </summary>
		public static SDL.SDL_Surface GetSurface(IntPtr surface) {
			return (SDL.SDL_Surface)Marshal.PtrToStructure(surface, typeof(SDL.SDL_Surface));
		}

		/// <summary>
		/// Converts a .NET Rectangle into an SDL Rectangle
		/// </summary>
		/// <param name="r">A rectangle.</param>
		/// <returns>SDL Style rectangle equal to the Rectangle param.</returns>
		public static SDL.SDL_Rect SDLRect(Rectangle r) {
			return new SDL.SDL_Rect() { x = r.X, y = r.Y, w = r.Width, h = r.Height };
		}

		public static void GetRendererOutputSize(IntPtr prenderer, ref Rectangle dstrect)
		{
			int w, h;
			w = h = 0;
      // The rectangle's X and Y are left as they were; only the size is replaced.
      SDL.SDL_GetRendererOutputSize(prenderer, out w, out h);
			dstrect.Width = w;
			dstrect.Height = h;
		}

		public static void GetRendererOutputSize(IntPtr prenderer, ref SDL.SDL_Rect dstrect)
		{
			int w, h;
			w = h = 0;
			SDL.SDL_GetRendererOutputSize(prenderer, out w, out h);
			dstrect.w = w;
			dstrect.h = h;
		}

		public static void DrawRect(IntPtr prenderer, SDL.SDL_Rect rect, uint clr)
		{
			// The colour is packed as 0xAARRGGBB, so 0xFF00FF00 gives r=0, g=255, b=0, a=255.
			byte b = (byte)(clr & 0x000000FF);
			byte g = (byte)((clr & 0x0000FF00) >> 8);
			byte r = (byte)((clr & 0x00FF0000) >> 16);
			byte a = (byte)((clr & 0xFF000000) >> 24);

			SDL.SDL_SetRenderDrawColor(prenderer, r, g, b, a);
			SDL.SDL_RenderDrawRect(prenderer, ref rect);
		}

		public static void DrawRect(IntPtr prenderer, Rectangle rect, uint clr)
		{
			SDL.SDL_Rect sdlRect = SDLRect(rect);
			byte b = (byte)(clr & 0x000000FF);
			byte g = (byte)((clr & 0x0000FF00) >> 8);
			byte r = (byte)((clr & 0x00FF0000) >> 16);
			byte a = (byte)((clr & 0xFF000000) >> 24);

			SDL.SDL_SetRenderDrawColor(prenderer, r, g, b, a);
			SDL.SDL_RenderDrawRect(prenderer, ref sdlRect);
		}

		/// <summary>
		/// Takes a .NET rectangle, and moves and resizes the dest window with that bounds
		/// </summary>
		/// <param name="win">The window to size and move</param>
		/// <param name="bounds">Rectangle sized for the resized window</param>
		public static void MoveAndSizeWindow(IntPtr win, System.Drawing.Rectangle bounds) {
			// Position is set before size, so the window never takes the new size at its old
			// place.
			SDL.SDL_SetWindowPosition(win, bounds.X, bounds.Y);
			SDL.SDL_SetWindowSize(win, bounds.Width, bounds.Height);
		}

		public static void SetWindowOnTop(IntPtr win) {
			SDL.SDL_SysWMinfo info = new SDL.SDL_SysWMinfo();
			// SDL_GetWindowWMInfo requires the version field to be filled in before the call.
			SDL.SDL_VERSION(out info.version);
			SDL.SDL_GetWindowWMInfo(win, ref info);
			// Passing 0 as the insert-after handle puts the window at the top of the Z order; the
			// NOMOVE and NOSIZE flags make the zero coordinates and sizes ignored.
			SetWindowPos(info.info.win.window, 0, 0, 0, 0, 0, SWP_NOREPOSITION | SWP_NOSIZE | SWP_NOMOVE);
		}

		public static IntPtr GethWnd(IntPtr pwin) {
			SDL.SDL_SysWMinfo info = new SDL.SDL_SysWMinfo();
			// SDL_GetWindowWMInfo requires the version field to be filled in before the call.
			SDL.SDL_VERSION(out info.version);
			SDL.SDL_GetWindowWMInfo(pwin, ref info);
			return info.info.win.window;
		}
	}
}
