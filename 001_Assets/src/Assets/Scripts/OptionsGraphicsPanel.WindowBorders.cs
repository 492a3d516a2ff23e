using System;
using System.Runtime.InteropServices;

namespace BrisaTec.Ccg
{
	public partial class OptionsGraphicsPanel
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct WinRect
		{
			public int Left, Top, Right, Bottom;
		}

		[DllImport("user32.dll")]
		private static extern IntPtr GetActiveWindow();

		[DllImport("user32.dll")]
		private static extern bool GetWindowRect(IntPtr window, out WinRect rect);

		[DllImport("user32.dll")]
		private static extern bool GetClientRect(IntPtr window, out WinRect rect);

		/// <summary>
		/// The width and the height that the game window's frame (borders and title bar) adds to its client area: zero
		/// where the game has no framed window of its own (not on Windows, or no active window).
		/// </summary>
		private static void GetWindowBorders(out int leftWindowBorder, out int topWindowBorder)
		{
			leftWindowBorder = 0;
			topWindowBorder = 0;
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return;
			}
			IntPtr window = GetActiveWindow();
			WinRect windowRect, clientRect;
			if (window != IntPtr.Zero && GetWindowRect(window, out windowRect) && GetClientRect(window, out clientRect))
			{
				leftWindowBorder = (windowRect.Right - windowRect.Left) - (clientRect.Right - clientRect.Left);
				topWindowBorder = (windowRect.Bottom - windowRect.Top) - (clientRect.Bottom - clientRect.Top);
			}
		}
	}
}
