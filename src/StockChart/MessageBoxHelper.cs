/*
 * Call PrepToCenterMessageBoxOnWindow on the thread that will show the box, just before showing
 * it. It records the owner's handle and installs a CBT hook for that thread, unless one is still
 * installed. CbtHook then acts on the next window activation on that thread: it centres that
 * window over the owner at its own size and removes the hook.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace StockChart
{
	/// <summary>
	/// Centres the next MessageBox of this thread on a window, through a thread hook that moves the
	/// box when it is activated and then unhooks itself.
	/// </summary>
	internal static class MessageBoxHelper
	{
		private const int WH_CBT = 5;
		private const int HCBT_ACTIVATE = 5;
		private const uint SWP_NOSIZE = 0x1, SWP_NOZORDER = 0x4, SWP_NOACTIVATE = 0x10;

		private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

		[StructLayout(LayoutKind.Sequential)]
		private struct RECT { public int Left, Top, Right, Bottom; }

		[DllImport("user32.dll")]
		static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);
		[DllImport("user32.dll")]
		static extern bool UnhookWindowsHookEx(IntPtr hhk);
		[DllImport("user32.dll")]
		static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll")]
		static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
		[DllImport("user32.dll")]
		static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
		[DllImport("kernel32.dll")]
		static extern uint GetCurrentThreadId();

		// Kept in a field so that the delegate lives as long as the hook.
		private static readonly HookProc _hookProc = CbtHook;
		private static IntPtr _hHook;
		private static IntPtr _hOwner;

		public static void PrepToCenterMessageBoxOnWindow(Window window)
		{
			// If the window has no handle yet, this is IntPtr.Zero, so GetWindowRect fails and the
			// box is not moved, though the hook is still removed.
			_hOwner = new WindowInteropHelper(window).Handle;
			if (_hHook == IntPtr.Zero)
				_hHook = SetWindowsHookEx(WH_CBT, _hookProc, IntPtr.Zero, GetCurrentThreadId());
		}

		private static IntPtr CbtHook(int nCode, IntPtr wParam, IntPtr lParam)
		{
			// The handle is read before it is cleared below, so CallNextHookEx still gets it after
			// unhooking.
			IntPtr hHook = _hHook;
			if (nCode == HCBT_ACTIVATE)
			{
				RECT owner, box;
				if (GetWindowRect(_hOwner, out owner) && GetWindowRect(wParam, out box))
				{
					// E.g. an owner spanning 100 to 700 and a box 200 wide give x = 100 + (600 -
					// 200) / 2 = 300.
					int x = owner.Left + ((owner.Right - owner.Left) - (box.Right - box.Left)) / 2;
					int y = owner.Top + ((owner.Bottom - owner.Top) - (box.Bottom - box.Top)) / 2;
					SetWindowPos(wParam, IntPtr.Zero, x, y, 0, 0, SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
				}
				UnhookWindowsHookEx(hHook);
				_hHook = IntPtr.Zero;
			}
			return CallNextHookEx(hHook, nCode, wParam, lParam);
		}
	}
}
