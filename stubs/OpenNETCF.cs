// Stand-in for the parts of the OpenNETCF assemblies that Dynamo3 and DynoLib call. The device
// library itself can't be had here; each call goes to coredll (stubs/coredll.c), as on the device.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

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
		private static List<IMessageFilter> filters = new List<IMessageFilter>();

		public static void AddMessageFilter(IMessageFilter filter)
		{
			filters.Add(filter);
		}

		// Runs the Windows Forms loop for the form.
		public static void Run(Form mainForm)
		{
			Application.Run(mainForm);
		}
	}
}
