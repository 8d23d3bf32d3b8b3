using System;
using System.Diagnostics;

namespace Dynamo3
{
	/// <summary>
	/// Summary description for Process.
	/// </summary>
	public class Process
	{
		private String processName;
		private IntPtr processId,mainWindowHandle;
		private String mainWindowName;

		public Process(IntPtr id, String procname)
		{
			processId = id;
			processName = procname;
			mainWindowHandle = IntPtr.Zero;
			mainWindowName = "";
		}

		public IntPtr ProcessId { get { return processId; } }

		public override string ToString()
		{
			return processName;
		}

		public String ProcessName { get { return processName; } }

		public IntPtr MainWindowHandle
		{ 
			get { return this.mainWindowHandle; }
			set 
			{
				this.mainWindowHandle = value;
				// Setting the handle also refreshes the cached window name.
				this.mainWindowName = Helpers.GetWindowName(value);
			}
		}

		public String WindowName { get { return mainWindowName; } }

		//returns 'true' if current process is active
		public bool IsActive()
		{
			// A process without a main window never counts as active.
			if ( mainWindowHandle != IntPtr.Zero ) {
				IntPtr hwnd = Helpers.GetActiveMainWindow();
				if (hwnd == mainWindowHandle) {
					return true;
				}
			}
			return false;
		}

		//activates the process
		public bool Activate()
		{
			// The calls short-circuit, so a failed step skips the later ones, and false means any
			// step failed.
			if(PlatformInvoke.CoreDll.SetForegroundWindow(mainWindowHandle)
                && PlatformInvoke.CoreDll.BringWindowToTop(mainWindowHandle)
                && PlatformInvoke.CoreDll.UpdateWindow(mainWindowHandle))
				return true;

			return false;
		}

		//closes the process, by killing it ('force') or nicely closing it
		public bool Kill(bool force)
		{
			if(force) 
			{
				// The process handle is closed on both the success and failure paths.
				IntPtr hProcess = PlatformInvoke.CoreDll.OpenProcess(PlatformInvoke.CoreDll.ProcessAccessFlags.All,0,processId);
				if (
					!(PlatformInvoke.CoreDll.TerminateProcess(hProcess,1)) //Kill the req process
					) { PlatformInvoke.CoreDll.CloseHandle(hProcess); return false;}  
				PlatformInvoke.CoreDll.CloseHandle(hProcess);
				return true;
			}
			else
			{
				// WM_CLOSE only asks the window to close, and the application may refuse.
				// SendMessage blocks until the window has handled the message, and true is
				// returned either way.
				PlatformInvoke.CoreDll.SendMessage(
					mainWindowHandle,           // handle to window
					0x0010,           // message identifier (WM_CLOSE)
					0,             // first message parameter
					0    ); // second message parameter
				return true;
			}
		}
	}
}
