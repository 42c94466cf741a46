using System;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.Revit.DB;
using PointStreamRevit;

namespace RevitHookTest
{
	/// <summary>
	/// Takes the mouse input of a panoramic view's window (Win32 hook) and hands drags to the navigation handler:
	/// dragging with the left button turns the view, a double click turns it back to the default orientation.
	/// Without a window handle it does nothing.
	/// </summary>
	public class InputHookHelper : IDisposable
	{
		/// <summary>
		/// A thread-local mouse hook. It is installed on the thread that owns the view window, with
		/// no module handle, as a hook inside the same process allows.
		/// </summary>
		private const int WH_MOUSE = 7;
		private const int WM_MOUSEMOVE = 0x0200;
		private const int WM_LBUTTONDOWN = 0x0201;
		private const int WM_LBUTTONUP = 0x0202;
		private const int WM_LBUTTONDBLCLK = 0x0203;

		// radians per pixel dragged
		private const double RadiansPerPixel = 0.005;

		[StructLayout(LayoutKind.Sequential)]
		private struct POINT
		{
			public int X;
			public int Y;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MOUSEHOOKSTRUCT
		{
			public POINT pt;
			public IntPtr hwnd;
			public uint wHitTestCode;
			public IntPtr dwExtraInfo;
		}

		private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("user32.dll")]
		private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

		[DllImport("user32.dll")]
		private static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);

		private readonly IntPtr m_windowHandle;
		private readonly HookProc m_hookProc;
		private PanoNavigationEventHandler m_eventHandler;
		private IntPtr m_hook = IntPtr.Zero;
		private POINT? m_dragStart;

		public InputHookHelper(IntPtr windowHandle, PanoNavigationEventHandler eventHandler)
		{
			m_windowHandle = windowHandle;
			m_eventHandler = eventHandler;
			m_hookProc = OnMouse; // kept so the delegate lives as long as the hook
		}

		public void InstallHooks()
		{
			// No window, or a hook already installed: nothing happens, so a second call cannot
			// replace the first hook's handle.
			if (m_windowHandle == IntPtr.Zero || m_hook != IntPtr.Zero)
				return;
			uint threadId = GetWindowThreadProcessId(m_windowHandle, out _);
			m_hook = SetWindowsHookEx(WH_MOUSE, m_hookProc, IntPtr.Zero, threadId);
		}

		public void SetEventHandler(PanoNavigationEventHandler eventHandler)
		{
			m_eventHandler = eventHandler;
		}

		public void SetDefaultOrientation(ViewOrientation3D defaultOrientation)
		{
			m_eventHandler?.SetDefaultOrientation(defaultOrientation);
		}

		private IntPtr OnMouse(int nCode, IntPtr wParam, IntPtr lParam)
		{
			// Negative codes must be passed on untouched.
			if (nCode >= 0)
			{
				var info = Marshal.PtrToStructure<MOUSEHOOKSTRUCT>(lParam);
				// Clicks on child windows of the view count as inside it.
				bool inView = info.hwnd == m_windowHandle || IsChild(m_windowHandle, info.hwnd);
				switch ((int)wParam)
				{
					case WM_LBUTTONDOWN:
						// A press outside the view clears any drag, so later moves turn nothing.
						m_dragStart = inView ? info.pt : null;
						break;
					case WM_MOUSEMOVE:
						if (m_dragStart is POINT start)
						{
							// The delta is taken from the previous move, not from the press. 20
							// pixels to the right gives Rotate(-0.1, 0).
							m_eventHandler?.Rotate(-(info.pt.X - start.X) * RadiansPerPixel, -(info.pt.Y - start.Y) * RadiansPerPixel);
							m_dragStart = info.pt;
						}
						break;
					case WM_LBUTTONUP:
						m_dragStart = null;
						break;
					case WM_LBUTTONDBLCLK:
						if (inView)
							m_eventHandler?.ResetOrientation();
						break;
				}
			}
			// Input is always passed on, so Revit still gets every click and move.
			return CallNextHookEx(m_hook, nCode, wParam, lParam);
		}

		public void Dispose()
		{
			if (m_hook != IntPtr.Zero)
			{
				UnhookWindowsHookEx(m_hook);
				// Zeroing lets Dispose run twice and lets InstallHooks install again.
				m_hook = IntPtr.Zero;
			}
		}
	}

	/// <summary>
	/// Finds the window of a 3D view among the children of Revit's main window by the view's name in its title.
	/// </summary>
	public class View3DHandleFinder
	{
		private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		private readonly string m_viewName;
		private readonly IntPtr m_mainWindowHandle;

		public View3DHandleFinder(string viewName, IntPtr mainWindowHandle)
		{
			m_viewName = viewName;
			m_mainWindowHandle = mainWindowHandle;
		}

		/// <summary>
		/// The view's window, or IntPtr.Zero if there is none.
		/// </summary>
		public IntPtr FindHandle()
		{
			if (m_mainWindowHandle == IntPtr.Zero || string.IsNullOrEmpty(m_viewName))
				return IntPtr.Zero;

			IntPtr found = IntPtr.Zero;
			// Titles are read up to 511 characters and matched by substring. The first child whose
			// title contains the name is taken.
			EnumChildWindows(m_mainWindowHandle, (hWnd, lParam) =>
			{
				var title = new StringBuilder(512);
				GetWindowText(hWnd, title, title.Capacity);
				if (title.ToString().Contains(m_viewName))
				{
					found = hWnd;
					// Returning false stops the enumeration at the first match.
					return false;
				}
				return true;
			}, IntPtr.Zero);
			return found;
		}
	}
}
