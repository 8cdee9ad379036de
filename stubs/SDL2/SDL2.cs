// Stand-in for the SDL2 C# bindings (namespace SDL2, classes SDL and SDL_ttf): only the members
// that TAWS calls, each a P/Invoke into the real libSDL2-2.0.so.0 and libSDL2_ttf-2.0.so.0
// (mapped by SDL2.dll.config). Layouts and values follow Debian's libsdl2-dev and
// libsdl2-ttf-dev headers (SDL 2.26).
using System;
using System.Runtime.InteropServices;

namespace SDL2
{
	public static class SDL
	{
		const string lib = "SDL2";

		public const uint SDL_INIT_VIDEO = 0x00000020;
		public const byte SDL_BUTTON_LEFT = 1;

		public enum SDL_bool { SDL_FALSE = 0, SDL_TRUE = 1 }

		[Flags]
		public enum SDL_WindowFlags : uint
		{
			SDL_WINDOW_OPENGL = 0x00000002,
			SDL_WINDOW_SHOWN = 0x00000004,
			SDL_WINDOW_BORDERLESS = 0x00000010,
			SDL_WINDOW_ALLOW_HIGHDPI = 0x00002000
		}

		public enum SDL_GLattr { SDL_GL_MULTISAMPLESAMPLES = 14 }

		public enum SDL_BlendMode { SDL_BLENDMODE_NONE = 0, SDL_BLENDMODE_BLEND = 1 }

		public enum SDL_RendererFlip { SDL_FLIP_NONE = 0 }

		public enum SDL_EventType : uint
		{
			SDL_WINDOWEVENT = 0x200,
			SDL_KEYDOWN = 0x300,
			SDL_KEYUP = 0x301,
			SDL_MOUSEBUTTONDOWN = 0x401,
			SDL_MOUSEBUTTONUP = 0x402
		}

		public enum SDL_WindowEventID : byte
		{
			SDL_WINDOWEVENT_SHOWN = 1,
			SDL_WINDOWEVENT_MOVED = 4,
			SDL_WINDOWEVENT_RESIZED = 5,
			SDL_WINDOWEVENT_CLOSE = 14
		}

		public enum SDL_Scancode
		{
			SDL_SCANCODE_UNKNOWN = 0,
			SDL_SCANCODE_B = 5,
			SDL_SCANCODE_J = 13,
			SDL_SCANCODE_X = 27,
			SDL_SCANCODE_KP_MINUS = 86,
			SDL_SCANCODE_KP_PLUS = 87,
			SDL_SCANCODE_LCTRL = 224,
			SDL_SCANCODE_RCTRL = 228
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_Rect { public int x, y, w, h; }

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_Point { public int x, y; }

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_Color { public byte r, g, b, a; }

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_version { public byte major, minor, patch; }

		/// <summary>The leading fields of SDL_Surface, up to the pixels pointer.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_Surface
		{
			public uint flags;
			public IntPtr format;
			public int w;
			public int h;
			public int pitch;
			public IntPtr pixels;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_MouseButtonEvent
		{
			public SDL_EventType type;
			public uint timestamp, windowID, which;
			public byte button, state, clicks, padding1;
			public int x, y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_WindowEvent
		{
			public SDL_EventType type;
			public uint timestamp, windowID;
			public SDL_WindowEventID windowEvent;
			public byte padding1, padding2, padding3;
			public int data1, data2;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_Keysym
		{
			public SDL_Scancode scancode;
			/// <summary>
			/// Declared as a plain int, and mod as a plain ushort, where the full binding types
			/// them as the SDL_Keycode and SDL_Keymod enums; the layout is the same, so the values
			/// read alike but must be compared as numbers.
			/// </summary>
			public int sym;
			public ushort mod;
			public uint unused;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_KeyboardEvent
		{
			public SDL_EventType type;
			public uint timestamp, windowID;
			public byte state, repeat, padding2, padding3;
			public SDL_Keysym keysym;
		}

		/// <summary>The 56-byte event union, with the views TAWS reads.</summary>
		[StructLayout(LayoutKind.Explicit, Size = 56)]
		public struct SDL_Event
		{
			[FieldOffset(0)] public SDL_EventType type;
			[FieldOffset(0)] public SDL_MouseButtonEvent button;
			[FieldOffset(0)] public SDL_WindowEvent window;
			[FieldOffset(0)] public SDL_KeyboardEvent key;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct INTERNAL_windows_wminfo { public IntPtr window; }

		/// <summary>The info union, which SDL writes whole: 64 bytes.</summary>
		[StructLayout(LayoutKind.Explicit, Size = 64)]
		public struct INTERNAL_SysWMDriverUnion
		{
			/// <summary>
			/// Only the Windows view is declared, where the full binding also has X11, Wayland,
			/// Cocoa and other views. Under X11, SDL's info begins with the Display pointer and
			/// only then the Window, so the first pointer-sized field read through this view is the
			/// display, not a window.
			/// </summary>
			[FieldOffset(0)] public INTERNAL_windows_wminfo win;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_SysWMinfo
		{
			public SDL_version version;
			public int subsystem;
			public INTERNAL_SysWMDriverUnion info;
		}

		/// <summary>The SDL_VERSION macro: the version these bindings were written against.</summary>
		public static void SDL_VERSION(out SDL_version x)
		{
			x.major = 2;
			x.minor = 26;
			x.patch = 5;
		}

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_Init(uint flags);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_GL_SetAttribute(SDL_GLattr attr, int value);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_CreateWindowAndRenderer(int width, int height, SDL_WindowFlags window_flags, out IntPtr window, out IntPtr renderer);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetWindowTitle(IntPtr window, string title);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetWindowIcon(IntPtr window, IntPtr icon);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetWindowPosition(IntPtr window, int x, int y);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_GetWindowPosition(IntPtr window, out int x, out int y);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetWindowSize(IntPtr window, int w, int h);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_GetWindowSize(IntPtr window, out int w, out int h);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint SDL_GetWindowFlags(IntPtr window);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetWindowBordered(IntPtr window, SDL_bool bordered);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern SDL_bool SDL_GetWindowWMInfo(IntPtr window, ref SDL_SysWMinfo info);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_PollEvent(out SDL_Event _event);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr SDL_RWFromFile(string file, string mode);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr SDL_LoadBMP_RW(IntPtr src, int freesrc);

		/// <summary>The SDL_LoadBMP macro.</summary>
		public static IntPtr SDL_LoadBMP(string file)
		{
			return SDL_LoadBMP_RW(SDL_RWFromFile(file, "rb"), 1);
		}

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_CreateRGBSurface(uint flags, int width, int height, int depth, uint Rmask, uint Gmask, uint Bmask, uint Amask);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_LockSurface(IntPtr surface);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_UnlockSurface(IntPtr surface);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_FreeSurface(IntPtr surface);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_CreateTextureFromSurface(IntPtr renderer, IntPtr surface);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_DestroyTexture(IntPtr texture);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_SetTextureBlendMode(IntPtr texture, SDL_BlendMode blendMode);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_SetRenderDrawBlendMode(IntPtr renderer, SDL_BlendMode blendMode);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_SetRenderDrawColor(IntPtr renderer, byte r, byte g, byte b, byte a);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_GetRendererOutputSize(IntPtr renderer, out int w, out int h);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_RenderClear(IntPtr renderer);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_RenderCopy(IntPtr renderer, IntPtr texture, ref SDL_Rect srcrect, ref SDL_Rect dstrect);

		/// <summary>The whole texture: srcrect is passed as NULL.</summary>
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_RenderCopy(IntPtr renderer, IntPtr texture, IntPtr srcrect, ref SDL_Rect dstrect);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_RenderCopyEx(IntPtr renderer, IntPtr texture, ref SDL_Rect srcrect, ref SDL_Rect dstrect, double angle, ref SDL_Point center, SDL_RendererFlip flip);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_RenderDrawRect(IntPtr renderer, ref SDL_Rect rect);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_RenderFillRect(IntPtr renderer, ref SDL_Rect rect);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_RenderPresent(IntPtr renderer);
	}

	public static class SDL_ttf
	{
		const string lib = "SDL2_ttf";

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern int TTF_Init();

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr TTF_OpenFont(string file, int ptsize);

		/// <summary>Takes UTF-16 text; the caller ends it with a terminator.</summary>
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr TTF_RenderUNICODE_Blended(IntPtr font, [MarshalAs(UnmanagedType.LPWStr)] string text, SDL.SDL_Color fg);
	}
}
