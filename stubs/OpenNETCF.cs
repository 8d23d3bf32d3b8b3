// Stand-in for the parts of the OpenNETCF assemblies that Dynamo3 and DynoLib call. The device
// library itself can't be had here; each call goes to coredll (stubs/coredll.c), as on the device.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OpenNETCF
{
	public class Enum2
	{
		public static Array GetValues(Type enumType)
		{
			return Enum.GetValues(enumType);
		}
	}
}

namespace OpenNETCF.Win32
{
	public enum GW { HWNDFIRST = 0, HWNDNEXT = 2 }

	public enum GWL { WNDPROC = -4, ID = -12, STYLE = -16, EXSTYLE = -20 }

	public enum WS
	{
		BORDER = 0x00800000,
		CAPTION = 0x00C00000,
		DISABLED = 0x08000000,
		DLGFRAME = 0x00400000,
		POPUP = unchecked((int)0x80000000),
		VISIBLE = 0x10000000
	}

	public enum WS_EX { NOACTIVATE = 0x08000000, TOPMOST = 0x00000008 }

	public enum WM { CLOSE = 0x0010, QUIT = 0x0012 }

	public enum HWND { MESSAGE = -3 }

	public enum SWP { HIDEWINDOW = 0x0080 }

	public class Win32Window
	{
		[DllImport("coredll")]
		public static extern int GetWindowLong(IntPtr hWnd, GWL nIndex);

		[DllImport("coredll")]
		public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		[DllImport("coredll")]
		public static extern bool SetWindowPos(IntPtr hWnd, HWND hWndInsertAfter, int x, int y, int cx, int cy, SWP flags);

		[DllImport("coredll")]
		public static extern IntPtr GetWindow(IntPtr hWnd, GW cmd);

		[DllImport("coredll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
	}
}

namespace OpenNETCF.Windows.Forms
{
	public interface IMessageFilter
	{
		bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m);
	}

	public class Application2
	{
		private const int PM_REMOVE = 1;
		private const int SW_HIDE = 0;
		private static List<IMessageFilter> filters = new List<IMessageFilter>();

		[StructLayout(LayoutKind.Sequential)]
		private struct MSG
		{
			public IntPtr hwnd;
			public int message;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public int x;
			public int y;
		}

		[DllImport("coredll")]
		private static extern bool PeekMessage(out MSG msg, IntPtr hWnd, int filterMin, int filterMax, int remove);

		[DllImport("coredll")]
		private static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

		public static void AddMessageFilter(IMessageFilter filter)
		{
			filters.Add(filter);
		}

		// Runs the Windows Forms loop for the form. A short timer pumps the device's message queue
		// through the filters; a message that no filter takes has no device window to go to here
		// and is dropped. The device is told when the form is shown or hidden. The filters belong
		// to this loop and go when it ends.
		public static void Run(Form mainForm)
		{
			Timer pump = new Timer();
			pump.Interval = 50;
			pump.Tick += delegate {
				MSG msg;
				while (PeekMessage(out msg, IntPtr.Zero, 0, 0, PM_REMOVE)) {
					Microsoft.WindowsCE.Forms.Message m = Microsoft.WindowsCE.Forms.Message.Create(msg.hwnd, msg.message, msg.wParam, msg.lParam);
					foreach (IMessageFilter filter in filters.ToArray())
						if (filter.PreFilterMessage(ref m))
							break;
				}
			};
			mainForm.VisibleChanged += delegate {
				if (mainForm.Visible)
					Win32.Win32Window.SetForegroundWindow(mainForm.Handle);
				else
					ShowWindow(mainForm.Handle, SW_HIDE);
			};
			pump.Start();
			try {
				Application.Run(mainForm);
			} finally {
				pump.Dispose();
				filters.Clear();
			}
		}
	}
}
