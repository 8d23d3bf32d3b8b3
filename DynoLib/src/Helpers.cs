/*
 * Window-management helpers built on coredll and the OpenNETCF Win32Window calls. They list
 * top-level windows, read their titles and style bits, and decide which windows to show, capture,
 * close or hide. GetStyles and GetWindowName feed most of these tests, and GetAllWindows walks the
 * sibling list that CloseProgram, GetTopMost and IsTopMost depend on. Settings move between a
 * Hashtable and either a registry key or a key=value text file, with folder placeholders expanded
 * on load. Other helpers toggle the input panel, write soft-key and autostart entries, take a
 * screenshot through DrawingWrapper and issue a hard reset.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Collections;
using Microsoft.WindowsCE.Forms;
using Microsoft.Win32;
using OpenNETCF;
using OpenNETCF.Win32;
using System.Text;
using Registry = Microsoft.Win32.Registry;
using RegistryKey = Microsoft.Win32.RegistryKey;


namespace DynoLib
{
	public class Helpers
	{
		private const int MAX_NAME_CHARS = 100;
		private static Random random = new Random();

		[DllImport("coredll.dll")]
		public static extern IntPtr LoadIcon(IntPtr hInst, string IconName);
	
		[DllImport("coredll.dll")]
		public static extern IntPtr GetModuleHandle(string lpModuleName);

		[DllImport("coredll.dll")]
		public static extern int Shell_NotifyIcon(int dwMessage, ref NOTIFYICONDATA pnid);

        [DllImport("coredll")]
		private static extern int GetWindowText(IntPtr hWnd,
			System.Text.StringBuilder sb, int maxCount);

        [DllImport("coredll")]
		private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("coredll")]
         private static extern bool SipSetInfo(bool[] ip);

        [DllImport("coredll")]
		public static extern IntPtr GetForegroundWindow();

        [DllImport("coredll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("coredll")]
		private static extern void LocalFree(IntPtr ptr);

        [DllImport("coredll")]
		private static extern IntPtr GetWindow(IntPtr ptr, uint c);

        [DllImport("coredll")]
		private static extern int GetClassName(IntPtr hWnd, System.Text.StringBuilder name, int maxchars);

        [DllImport("coredll")]
         private static extern bool GetClassInfo(IntPtr hWnd, string name, ref WNDCLASS wndClass);

        [DllImport("coredll")]
        private static extern int GetClassLong(IntPtr hWnd, int index);

        [DllImport("coredll")]
        private static extern int GetLastError();

        [DllImport("coredll")]
        private static extern uint GetDlgItemText(IntPtr hWnd, int item, System.Text.StringBuilder sb, int maxchars);

        [DllImport("coredll")]
        private static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("coredll")]
        public static extern bool IsChild(IntPtr parent, IntPtr child);

        [DllImport("coredll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint id);

        [DllImport("coredll")]
        private static extern bool SipShowIM(byte flag);

        [DllImport("coredll")]
        private static extern bool SHSipPreference(IntPtr hWnd, int state);

        [DllImport("coredll")]
		private static extern int GetDeviceCaps(IntPtr hdc, int index);

        /* used for hard reset */
        [DllImport("Coredll.dll")]
        private static extern int KernelIoControl(
            int dwIoControlCode,
            IntPtr lpInBuf,
            int nInBufSize,
            IntPtr lpOutBuf,
            int nOutBufSize,
            ref int lpBytesReturned);

        [DllImport("Coredll.dll")]
        private static extern void SetCleanRebootFlag();

		/// <summary>
		/// Passes win with state 1 to SHSipPreference and returns its result.
		/// </summary>
		public static bool HideInput(IntPtr win) {
			return Helpers.SHSipPreference(win,1);
		}

		/// <summary>
		/// Maps false to flag 0 and true to flag 1 for SipShowIM and returns its result.
		/// </summary>
		public static bool ShowInput(bool show) {
			if(!show)
				return Helpers.SipShowIM(0);
			else
				return Helpers.SipShowIM(1);
		}

		// Overloaded accessor to allow usage of managed enums
		public static IntPtr GetWindow(IntPtr ptr, GW gw)
		{
			// Casts the managed GW value to the raw uint that the native GetWindow takes.
			return GetWindow(ptr, (uint)gw);
		}

		// returns /Path/To/Dynamo2
		public static string ExecutingDir()
		{
			// Directory of the assembly's first module plus a trailing backslash, so callers can
			// append file or folder names directly.
			return Path.GetDirectoryName((Assembly.GetExecutingAssembly().GetModules())[0].FullyQualifiedName)+"\\";
		}

		// reads the settings from the registry
		public static Hashtable LoadRegSettings()
		{ 
			Hashtable result = new Hashtable();

			// The key must already exist (see RegSettingsExist); OpenSubKey returns null
			// otherwise, and the next line then throws. Each value is stored under its own name
			// with whatever type the registry returns.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\LanroliaSoftware\Dynamo2");
			string[] keys = rk.GetValueNames();
			foreach(string val in keys)
				result[val] = rk.GetValue(val);

			rk.Close();

			return result;
		}

        public static void GrabPhoneSoftKey(bool grab)
        {
            if (grab)
            {
                // The same Default label and Open path are written under both the Home and the
                // Today key trees; passing false changes nothing.
                RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Home\Keys\113");
                rk.SetValue("Default", "Dynamo");
                rk.SetValue("Open", ExecutingDir()+@"dynamo3.exe");
                rk.Close();

                rk = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Today\Keys\113");
                rk.SetValue("Default", "Dynamo");
                rk.SetValue("Open", ExecutingDir()+@"dynamo3.exe");
                rk.Close();
            }

        }

        // loads a file containing key=value pairs (both strings)
        // standard C++ style comments, images=**IMAGEDIR**\
		public static Hashtable LoadFileSettings(string file)     
		{
			Hashtable result = new Hashtable();

			// A missing file is not an error and simply yields an empty table.
			if(!File.Exists(file))
				return result; // empty result

			StreamReader reader = new StreamReader(file);
			string executingDir = Helpers.ExecutingDir();
			string imageDir = executingDir + "images\\";
			string themeDir = executingDir + "themes\\";

			string line;
			while((line = reader.ReadLine()) != null)
			{
				// Only lines whose first two characters are // are skipped; an indented comment is
				// parsed like any other line.
				if(!line.StartsWith("//"))
				{
					// element should be key = value
					string[] elem = line.Split('=');
					// Lines without exactly one '=' are dropped, including blank lines and values
					// that contain '='. A repeated key overwrites the earlier one.
					if(elem.Length == 2)
					{
						string key = elem[0].Trim();
						string val = elem[1].Trim();
						// Placeholders expand to folders under ExecutingDir that end in a
						// backslash: a value of IMAGEDIRback.png becomes the executable's folder
						// followed by images\back.png.
						val = val.Replace("IMAGEDIR", imageDir);
						val = val.Replace("DYNODIR", executingDir);
						val = val.Replace("THEMEDIR", themeDir);
						result[key] = val;
					}
				}
			}
			reader.Close();

			return result;
		}

		// dumps the settings to the file
		public static void SaveFileSettings(Hashtable settings, string file)
		{
			// Overwrites the file. LoadFileSettings skips the header line because it starts with
			// //, and skips the blank line because it has no '='. Values are written already
			// expanded, so placeholders do not come back, and any non-string value makes the cast
			// throw.
			StreamWriter sw = new StreamWriter(file, false);
			sw.WriteLine("// Auto-generated theme file for Dynamo2 (www.lanrolia-software.example)");
			sw.WriteLine();
			foreach(string key in settings.Keys)
				sw.WriteLine(key+"="+(string)settings[key]);
			sw.Close();
		}


		// dumps the settings to the registry
		public static void SaveRegSettings(Hashtable settings)
		{
			// Creates the key if needed and stores every entry as a string, replacing any existing
			// value of the same name.
			RegistryKey settingsFile = Registry.LocalMachine.CreateSubKey(@"Software\LanroliaSoftware\Dynamo2");
			foreach(string key in settings.Keys)
				settingsFile.SetValue(key, (string)settings[key]);
			settingsFile.Close();
		}

		// determines if the settings exist in the registry
		public static bool RegSettingsExist()
		{
			RegistryKey regSettings = 
                Registry.LocalMachine.OpenSubKey(@"Software\LanroliaSoftware\Dynamo2");
			// A null key means the settings are absent; an opened key is closed at once because
			// only its existence matters.
			if(regSettings == null) 
				return false;
			else 
			{
				regSettings.Close();
				return true;
			}
		}

		// determines if this running program is on the system blacklist
		public static bool SystemProgram(RunningProgram rp)
		{
			// Titles are matched exactly, case included, and an empty title also counts as a
			// system program.
			string title = rp.Title;
			if ((title == "Programs") ||
				(title == "Desktop") ||
				(title == "Settings") ||
				(title == "MS_SIPBUTTON") ||
				(title == ""))
				return(true);
			
			return (false);
		}

		// gets all the window handles
		public static IntPtr[] GetAllWindows(IntPtr anyValidWinHandle)
		{
			// Starts from the first window in anyValidWinHandle's sibling list, so the result does
			// not depend on where that window sits, and follows HWNDNEXT until a zero handle.
			IntPtr first = GetWindow(anyValidWinHandle, GW.HWNDFIRST);
			System.Collections.ArrayList l = new System.Collections.ArrayList();
			for(IntPtr next=first; next!=IntPtr.Zero; next=GetWindow(next,GW.HWNDNEXT))
				l.Add(next);

			IntPtr[] result = new IntPtr[l.Count];
			for(int i=0; i<result.Length; i++)
				result[i] = (IntPtr)l[i];

			return result;
		}

		// gets the style bits for this window
		public static GWL GetStyle(IntPtr win)
		{
			// Returns the raw style value typed as GWL, not split into separate flags.
			return (GWL)Win32Window.GetWindowLong(win, GWL.STYLE);
        }		

		// gets the style bits for this window
		public static WS[] GetStyles(IntPtr win)
		{
			int styleInt = Win32Window.GetWindowLong(win, GWL.STYLE);
			System.Collections.ArrayList al = new System.Collections.ArrayList();
            // A WS value is reported only when every one of its bits is set in the style, so a
            // multi-bit value needs all of its bits present.
            foreach (WS value in Enum2.GetValues(typeof(WS)))
				if((styleInt&(int)value) == (int)value)
					al.Add(value);

			return (WS[])al.ToArray(typeof(WS));
		}

		// gets the extended style bits for this window
		public static WS_EX[] GetExtendedStyles(IntPtr win)
		{
			int styleInt = Win32Window.GetWindowLong(win, GWL.EXSTYLE);
			System.Collections.ArrayList al = new System.Collections.ArrayList();
            // Same all-bits rule as GetStyles, applied to the extended style.
            foreach (WS_EX value in Enum2.GetValues(typeof(WS_EX)))
				if((styleInt&(int)value) == (int)value)
					al.Add(value);

			return (WS_EX[])al.ToArray(typeof(WS_EX));
		}

		// returns parent window
		public static IntPtr GetParentWindow(IntPtr win)
		{
			return Helpers.GetParent(win);
		}

		public static long GetID(IntPtr win)
		{
            // The GWL.ID value from GetWindowLong, widened to long.
            return Win32Window.GetWindowLong(win, GWL.ID);
		}

        /// <summary>
        /// Refuses Desktop and ActiveSync titles by returning false, and otherwise picks one of
        /// three ways to close the window. Windows with WS.POPUP get message 0x111 and then
        /// WM.CLOSE. Windows whose window procedure reads as zero, or that are titled Programs or
        /// Games, are only hidden. Any other window gets WM.CLOSE after every other window with the
        /// same non-empty title has been sent one. Every path after the title check returns true.
        /// </summary>
        public static bool CloseProgram(IntPtr window)
        {
            string windowName = GetWindowName(window);

            if (windowName == "Desktop" || windowName == "ActiveSync")
                return false;


            // hasCloseButton is set only when WS.POPUP is among the style flags.
            WS[] st = GetStyles(window);
            bool hasCloseButton = false;

            for (int i = 0; i < st.Length; i++)
            {
                if (st[i] == WS.POPUP)
                {
                    hasCloseButton = true;
                    break;
                }
            }

            if (hasCloseButton)
            {
                Win32Window.SendMessage(window, 0x111, 1, 0);
                Win32Window.SendMessage(window, (int)WM.CLOSE, 1, 0);
                return true;
            }

            int wndProc = Win32Window.GetWindowLong(window, GWL.WNDPROC);

            if (wndProc == 0 || windowName == "Programs" || windowName == "Games")
            {
                // Moves the window under HWND.MESSAGE with SWP.HIDEWINDOW instead of sending it a
                // close message.
                Win32Window.SetWindowPos(window, HWND.MESSAGE, 0, 0, 0, 0, SWP.HIDEWINDOW);
                return (true);
            }

            // Scans every sibling. The w != window test saves the target for the final message
            // below, and the empty-title test keeps untitled windows from matching each other.
            IntPtr w = GetWindow(window, GW.HWNDFIRST);

            while (w != IntPtr.Zero)
            {
                if (windowName == GetWindowName(w) && w != window && windowName != String.Empty)
                {
                    Win32Window.SendMessage(w, (int)WM.CLOSE, 1, 0);
                }
                w = GetWindow(w, GW.HWNDNEXT);
            }

            Win32Window.SendMessage(window, (int)WM.CLOSE, 1, 0);

            return (true);
        }

		/// <summary>
		/// Applies the same title refusal as CloseProgram, and also refuses an untitled window
		/// whose raw style equals 0x12000000 exactly. Any other window is reported closable.
		/// </summary>
		public static bool CanClose(IntPtr window)
		{
			string windowName = GetWindowName(window);

			if (windowName == "Desktop" || windowName == "ActiveSync")
				return false;

			if (windowName == "" && (int)GetStyle(window) == 0x12000000)
			    return false;

			return true;
		}

        // performs a hard reset.
        internal static void HardReset()
        {
            // SetCleanRebootFlag runs before the KernelIoControl request with this code, and
            // neither call's result nor lpBytesReturned is read.
            int dwIoControlCode = 0x0101003C;
            int lpBytesReturned = 0;
            Helpers.SetCleanRebootFlag();
            Helpers.KernelIoControl(dwIoControlCode, IntPtr.Zero, 0, IntPtr.Zero, 0, ref lpBytesReturned);
        }

		// checks to see if any window in this app is top-most
		public static IntPtr GetTopMost(IntPtr anyWin)
		{
			// Checks every window in anyWin's sibling list and returns the first one in z-order
			// that carries WS_EX.TOPMOST.
			IntPtr[] windows = Helpers.GetAllWindows(anyWin);
			foreach(IntPtr win in windows)
			{
				int style = Win32Window.GetWindowLong(win, GWL.EXSTYLE);
				if((style&(int)WS_EX.TOPMOST) == (int)WS_EX.TOPMOST)
					return win; // it's topmost, so return it
			}
			return IntPtr.Zero; // no topmost windows
		}

		// checks to see if any window in this app is top-most
		public static bool IsTopMost(IntPtr checkWin)
		{
			// True unless some other sibling window is topmost. checkWin's own TOPMOST bit is
			// never required, so with no topmost window at all the result is still true.
			IntPtr[] windows = Helpers.GetAllWindows(checkWin);
			foreach(IntPtr win in windows)
			{
				int style = Win32Window.GetWindowLong(win, GWL.EXSTYLE);
				if((style&(int)WS_EX.TOPMOST) == (int)WS_EX.TOPMOST && win != checkWin)
					return false;
			}
			return true;
		}

		// takes a screen shot
		public static Bitmap CaptureScreen(int width, int height)
		{
			// Copies the top-left width by height pixels of the foreground window's window DC into
			// a 24-bit DIB and returns them as a decoded Bitmap. width must be even, or
			// CreateBitmap throws.
			IntPtr hWnd = GetForegroundWindow();
			IntPtr hWndDc = DrawingWrapper.GetDC(hWnd);
			IntPtr memDc = DrawingWrapper.CreateCompatibleDC(hWndDc);
			IntPtr dib;
			IntPtr pvBits;

			
			BITMAPINFO bmi1 = DrawingWrapper.GetOurNiceBitmap(width, height);

			//Create the memory DC for the screen
			dib = DrawingWrapper.CreateDIBSection(new IntPtr(0), bmi1, 0, out pvBits, new IntPtr(0), 0);
			// The previous bitmap is kept so it can be selected back into memDc before that DC and
			// the DIB are deleted.
			IntPtr oldbmp = DrawingWrapper.SelectObject(memDc, dib);

			//Get the device window DC
			IntPtr dc = DrawingWrapper.GetWindowDC(hWnd);            
			
			DrawingWrapper.BitBlt(memDc,	0 , 0, width, height, dc, 0, 0, DrawingWrapper.SRCCOPY);

			// biSizeImage bytes, which is width*height*3, are copied out while the DIB still
			// exists.
			byte[] bitmapData = new byte[bmi1.biSizeImage];
			Marshal.Copy(pvBits, bitmapData, 0, bmi1.biSizeImage);

			// We want to dispose of the current bitmap.
			DrawingWrapper.SelectObject(memDc, oldbmp);
			DrawingWrapper.DeleteDC(memDc);
			DrawingWrapper.ReleaseDC(hWnd,hWndDc);
			// The DC from GetDC and the DC from GetWindowDC are released separately, both against
			// hWnd.
			DrawingWrapper.ReleaseDC(hWnd, dc);
			// pvBits belongs to the DIB section, which is deleted with it.
			DrawingWrapper.DeleteObject(dib);

			// use this method to export as .bmp if you want
			byte[] bmpData = DrawingWrapper.CreateBitmap(width, height, bitmapData, bmi1);

            // The stream is left open because a Bitmap built from a stream needs that stream for
            // its lifetime.
            MemoryStream ms = new MemoryStream(bmpData);

            return new Bitmap(ms);
		}

		// determines if we want this screenshot
		public static bool WeWantCapture(IntPtr window)
		{
			// The iTask title is excluded before any style is checked.
			string windowName = GetWindowName(window);
			if(windowName == "iTask")
				return false; // definitely not!

			bool weWantCapture = false;
			bool border = false;
			bool maximizeButton = false;
			bool popup = false;
			int buttons = 0;

			WS[] st = GetStyles(window);
			// The first DISABLED or DLGFRAME flag returns false at once, and VISIBLE is what makes
			// the result true.
			foreach(WS style in st) {
				if(style == WS.VISIBLE)
					weWantCapture = true;
				else if(style == WS.DISABLED)
					return false;
				else if(style == WS.DLGFRAME)
					return false;
				else if(style == WS.CAPTION)
					buttons++;
				else if(style == WS.BORDER)
					border = true;
				else if(style == WS.POPUP)
					popup = true;
			}
			
			WS_EX[] ex = GetExtendedStyles(window);
			// A window with WS_EX.NOACTIVATE is rejected even when it is visible.
			foreach(WS_EX style in ex)
				if(style == WS_EX.NOACTIVATE)
					return false;


			if(border) { 
				if(maximizeButton && buttons == 4 && !popup)
					return false; // windows mobile program
			}
			
			// True only for a visible window without DISABLED, DLGFRAME or NOACTIVATE, since
			// maximizeButton stays false.
			return weWantCapture;
		}

		// determines if we want this window displayed to the user
		public static bool WeWantDisplay(IntPtr window)
		{
			// Looser than WeWantCapture: only VISIBLE and DISABLED are looked at.
			bool weWantDisplay = false;
			
			WS[] st = GetStyles(window);
			foreach(WS style in st)
				if(style == WS.VISIBLE)
					weWantDisplay = true;
				else if(style == WS.DISABLED)
					return false;
			
			return weWantDisplay;
		}

		// get the window name from the window handle
		public static string GetWindowName(IntPtr window)
		{
			// A window without a title gives length 0, a one-character buffer and an empty string.
			int textLen  = Helpers.GetWindowTextLength(window) + 1; //the +1 is for the \0
			System.Text.StringBuilder sb  = new System.Text.StringBuilder(textLen);
			Helpers.GetWindowText(window, sb, textLen);
			return (sb.ToString());
		}

		public static bool IsVisibleWindow(IntPtr window)
		{
			WS[] st = GetStyles(window);
			foreach(WS style in st) {
				if(style == WS.VISIBLE) 
					return true;
			}
			return false;
		}


		// Autostart functions
		public static bool GetAutostart()
		{
			// Uses a key separate from the settings key and creates it when missing. The stored
			// string must parse as an integer, or int.Parse throws, and only 1 means on.
			RegistryKey autostart = Registry.LocalMachine.CreateSubKey(@"Software\LanroliaSoftware\Dynamo2b");
			string autostartVal = (string)autostart.GetValue("autostart", "0"); // default to off
			int i = int.Parse(autostartVal);
			autostart.Close();
			return i == 1;
		}		

		public static void SetAutostart(bool autostart)
		{
			RegistryKey autostartKey = Registry.LocalMachine.CreateSubKey(@"Software\LanroliaSoftware\Dynamo2b");
			string val = autostart? "1" : "0";
			autostartKey.SetValue("autostart", val);
			autostartKey.Close();


			// OpenSubKey returns null when the shell folders key is missing.
			RegistryKey folderKey = Registry.LocalMachine.OpenSubKey(@"Explorer\Shell Folders");
            // Falls back to \Windows\StartUp when the key or the value is absent.
            string startupDir = (folderKey == null ? @"\Windows\StartUp" : (string)folderKey.GetValue("StartUp", @"\Windows\StartUp")) + @"\";
            if (folderKey != null)
                folderKey.Close();

			// File.Delete raises no error when the link is absent, so turning autostart off twice
			// is harmless.
			if(autostart)
			{
				// create autostart link
				StreamWriter sw = new StreamWriter(startupDir+@"dynamo.lnk", false);
				// Writes a one-line text shortcut: a number, a #, then the quoted path of the
				// executable in ExecutingDir.
				sw.WriteLine(@"260#""" + Helpers.ExecutingDir()+@"Dynamo2.exe""");
				sw.Close();
			}
			else
			{
				// delete link if it exists
				File.Delete(startupDir+@"dynamo.lnk");
			}
		}
	}
}
