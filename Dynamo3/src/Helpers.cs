/*
 * Static helpers that show or hide the on-screen input panel and find the program folder. They
 * load settings from a registry key or a key=value text file and write them back to a file. They
 * also inspect native windows through GetWindowLong, GetWindowText and GetParent. Style words are
 * expanded into flag arrays by reading every public static field of the enum through reflection.
 * The capture test combines a style check with an exact match of the window text against
 * Settings.bannedWindows, and no call order is required between the methods.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Reflection;
using Microsoft.Win32;


namespace Dynamo3 {
    /// <summary>
    /// Holds only static methods and fields; it is never instantiated by the code shown.
    /// </summary>
    public class Helpers {
        private const int MAX_NAME_CHARS = 100;

        // Hides the input panel for the window
        public static bool HideInput(IntPtr win) {
            return PlatformInvoke.CoreDll.SHSipPreference(win, 1);
        }

        // Opens the input panel if show == true
        public static bool ShowInput(bool show) {
            // The flag is mapped to 1 or 0 and the native result is passed back unchanged.
            if (show) return PlatformInvoke.CoreDll.SipShowIM(1);
            else return PlatformInvoke.CoreDll.SipShowIM(0);
        }

        public static string ExecutingDir() {
            // The result always ends in a backslash, so callers can append a file or folder name
            // directly.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\";
        }

        public static Hashtable LoadRegSettings() {
            // Loads the settings from registry.
			
            Hashtable ht = new Hashtable();
            RegistryKey rk;
			
            rk = Registry.LocalMachine.OpenSubKey("Software\\LanroliaSoftware\\Dynamo2");
            // A missing key gives an empty table rather than null, so callers can look keys up
            // without a null check.
            if (rk == null) return ht;
            string [] names = rk.GetValueNames();
            foreach (string n in names) {
                // Values keep the type the registry returns, so a table loaded here may hold
                // non-string values.
                ht[n] = rk.GetValue(n);
            }
            rk.Close();
			
            return ht;
        }

		
        public static Hashtable LoadFileSettings(string file) {
            // Loads the settings from a file.
			
            Hashtable          ht = new Hashtable();
            
            // A missing file is treated like an empty one and yields an empty table.
            if (!File.Exists(file)) return ht;
            
            StreamReader r = new StreamReader(file);
            string       currDir = ExecutingDir() + "\\";
            string       imgDir = currDir + "images\\";
            string       themeDir = currDir + "themes\\";
            string       line;

            while ((line = r.ReadLine()) != null) {
                // Lines starting with "//" are skipped, which also drops the header line that
                // SaveFileSettings writes.
                if (!line.StartsWith("//")) {
                    // Break the settings line into key and value
                    string [] keyVal = line.Split(new char [] {'='} );
                    // Only lines with exactly one '=' are kept: a blank line or one without '='
                    // gives one part, and a value containing '=' gives three or more, so both are
                    // ignored.
                    if (keyVal.Length == 2) {
                        string key = keyVal[0].Trim();
                        string val = keyVal[1].Trim();
                        // Placeholder tokens become absolute folder paths; for example
                        // "IMAGEDIRbg.png" becomes the images folder path followed by "bg.png".
                        val = val.Replace("IMAGEDIR", imgDir);
                        val = val.Replace("DYNODIR", currDir);
                        val = val.Replace("THEMEDIR", themeDir);

                        // A key that appears again later in the file replaces the earlier value.
                        ht[key] = val;
                    }
                }
            }
            r.Close();

            return ht;
        }


        /// <summary>
        /// The file is overwritten; every key must be a string and every value a string or null,
        /// otherwise the loop or the cast throws.
        /// </summary>
        public static void SaveFileSettings(Hashtable Settings, string file) {
            // Store the settings into a file

            StreamWriter w = new StreamWriter(file, false);
            w.WriteLine("// Auto-generated theme file for Dynamo2 (www.lanrolia-software.com)");
            w.WriteLine();
            
            foreach (string k in Settings.Keys) {
                w.WriteLine(k + "=" + (string)Settings[k]);
            }
            w.Close();
        }


        public static IntPtr[] GetAllWindows(IntPtr anyValidWinHandle) {
            // Get all windows in the system
            IntPtr firstWindow = PlatformInvoke.CoreDll.GetWindow(anyValidWinHandle, PlatformInvoke.CoreDll.GW.HWNDFIRST);
            ArrayList windows = new ArrayList();

            // Walks the sibling chain from the first window at the level of the given handle until
            // GetWindow returns a zero handle.
            for (IntPtr win = firstWindow; win != IntPtr.Zero; win = PlatformInvoke.CoreDll.GetWindow(win, PlatformInvoke.CoreDll.GW.HWNDNEXT)) {
                windows.Add(win);
            }
			
            // The typed conversion gives IntPtr[] rather than object[]; an empty chain gives an
            // empty array.
            return (IntPtr[])windows.ToArray(typeof(IntPtr));
        }		


        public static PlatformInvoke.CoreDll.GWL GetStyle(IntPtr window) {
            // Return the style integer of the window
			
            return (PlatformInvoke.CoreDll.GWL)PlatformInvoke.CoreDll.GetWindowLong(window, PlatformInvoke.CoreDll.GWL.STYLE);
        }

				
        public static PlatformInvoke.CoreDll.WindowStyles[] GetStyles(IntPtr window) {
            // Return the list of style flags from the window
            PlatformInvoke.CoreDll.GWL windowLong = (PlatformInvoke.CoreDll.GWL)PlatformInvoke.CoreDll.GetWindowLong(window, PlatformInvoke.CoreDll.GWL.STYLE);

            int integer = (int)windowLong;
            ArrayList flags = new ArrayList();

            // The member passed only supplies the enum type; EnumToArray returns every member of
            // it.
            foreach (Enum e in EnumToArray(PlatformInvoke.CoreDll.WindowStyles.WS_OVERLAPPED)) {
                PlatformInvoke.CoreDll.WindowStyles flag = (PlatformInvoke.CoreDll.WindowStyles)e;
                // A flag counts only when all its bits are set, so a member whose value is 0
                // passes for every window.
                if ((integer & (int)flag) == (int)flag) {
                    flags.Add(flag);
                }
            }			
            return (PlatformInvoke.CoreDll.WindowStyles[])flags.ToArray(typeof(PlatformInvoke.CoreDll.WindowStyles));
        }


        public static Enum[] EnumToArray(Enum enumeration) {
            // Return the enumeration as an array
			
            Type          type = enumeration.GetType();
            FieldInfo[]   fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);
            Enum[]        flags = new Enum[fields.Length];
			
            for (int i = 0; i < fields.Length; i++) {
                // The fields are static, so the instance argument to GetValue does not affect the
                // value read.
                flags[i] = (Enum)fields[i].GetValue(enumeration);
            }
            return flags;
        }


        public static PlatformInvoke.CoreDll.WindowExStyles[] GetExtendedStyles(IntPtr window) {
            // Return the list of extended style flags from the window
			
            int style = PlatformInvoke.CoreDll.GetWindowLong(window, PlatformInvoke.CoreDll.GWL.EXSTYLE);
			
            ArrayList flags = new ArrayList();

            // Same bit test as GetStyles, applied to the extended style word.
            foreach (Enum e in EnumToArray(PlatformInvoke.CoreDll.WindowExStyles.WS_EX_LEFT)) {
                PlatformInvoke.CoreDll.WindowExStyles flag = (PlatformInvoke.CoreDll.WindowExStyles)e;		
                if ((style & (int)flag) == (int)flag) {
                    flags.Add(flag);
                }
            }

            return (PlatformInvoke.CoreDll.WindowExStyles[])flags.ToArray(typeof(PlatformInvoke.CoreDll.WindowExStyles));
        }


        public static long GetID(IntPtr window) {
            // Return the id of the window
			
            return PlatformInvoke.CoreDll.GetWindowLong(window, PlatformInvoke.CoreDll.GWL.ID);
        }


        /// <summary>
        /// Unlike IsWindowCapturable, this skips the banned-name check and tests style alone.
        /// </summary>
        public static bool IsWindowDisplayable(IntPtr window) {
            // Is the window at all displayable

            if (IsWindowStyleAllowed(window)) {
                return true;
            }
            return false;
        }		

		
        public static bool IsWindowCapturable(IntPtr window) {
            // Is the window allowed to be captured

            if (IsWindowNameAllowed(window) &&
                IsWindowStyleAllowed(window)) {
                return true;
            }
            return false;
        }
		

        private static Random random = new Random();
		
        private static bool IsWindowNameAllowed(IntPtr window) {
            // Window name must not be one of the banned names
            string name = GetWindowName(window);
			
            // The comparison is exact and case-sensitive, so a title that differs only in case is
            // still allowed.
            foreach (string bannedName in Settings.bannedWindows)
            {
                if (name == bannedName) return false;
            }
			
            return true;
        }

		
        public static bool IsSystemWindow(Process p, IntPtr window) {
            // Shell windows other than the desktop are considered system windows
			
            if (p.ProcessName == "shell32.exe" && GetWindowName(window) != "Desktop") {
                return true;
            }
            return false;
        }										  

		
        private static bool IsWindowStyleAllowed(IntPtr window) {
            // Window must have the correct style
			
            PlatformInvoke.CoreDll.WindowStyles   style = (PlatformInvoke.CoreDll.WindowStyles)(uint)PlatformInvoke.CoreDll.GetWindowLong(window, PlatformInvoke.CoreDll.GWL.STYLE);
            PlatformInvoke.CoreDll.WindowExStyles exstyle = (PlatformInvoke.CoreDll.WindowExStyles)(uint)PlatformInvoke.CoreDll.GetWindowLong(window, PlatformInvoke.CoreDll.GWL.EXSTYLE);
            // The window must be visible and must not be disabled, have a dialog frame, be a
            // popup, or carry the no-activate extended style.
            if ((style & PlatformInvoke.CoreDll.WindowStyles.WS_VISIBLE) == PlatformInvoke.CoreDll.WindowStyles.WS_VISIBLE &&
                (style & PlatformInvoke.CoreDll.WindowStyles.WS_DISABLED) != PlatformInvoke.CoreDll.WindowStyles.WS_DISABLED &&
                (style & PlatformInvoke.CoreDll.WindowStyles.WS_DLGFRAME) != PlatformInvoke.CoreDll.WindowStyles.WS_DLGFRAME &&
                (style & PlatformInvoke.CoreDll.WindowStyles.WS_POPUP) != PlatformInvoke.CoreDll.WindowStyles.WS_POPUP &&
                (exstyle & PlatformInvoke.CoreDll.WindowExStyles.WS_EX_NOACTIVATE) != PlatformInvoke.CoreDll.WindowExStyles.WS_EX_NOACTIVATE) {
                return true;
            }
            return false;
        }
		
		
        public static string GetWindowName(IntPtr window) {
            // Gets the name text of the window
			
            int length = PlatformInvoke.CoreDll.GetWindowTextLength(window) + 1;
            StringBuilder builder = new StringBuilder(length);
            PlatformInvoke.CoreDll.GetWindowText(window, builder, length);
			
            return builder.ToString();
        }

		
        public static IntPtr GetAncestorWindow(IntPtr window) {
            // Returns the ancestor of the window
			
            IntPtr parent = PlatformInvoke.CoreDll.GetParent(window);
            if (parent != IntPtr.Zero) {
                // Recursion climbs one parent per call and stops at the first window whose
                // GetParent returns zero, the topmost ancestor.
                return GetAncestorWindow(parent);
            } else {
                return window;
            }
        }


        public static IntPtr GetActiveMainWindow() {
            // Returns the main window of the current foreground (focused) window
			
            IntPtr foreground = PlatformInvoke.CoreDll.GetForegroundWindow();

            if (foreground != System.IntPtr.Zero) {
                return GetAncestorWindow(foreground);
            } else {
                // Callers must handle this exception when no window has focus.
                throw new Exception("No foreground window detected");
            }
        }

		
        public static bool IsWindowVisible(IntPtr window) {
            // Is the window visible
			
            PlatformInvoke.CoreDll.WindowStyles[] styles = GetStyles(window);

            foreach (PlatformInvoke.CoreDll.WindowStyles s in styles) {
                // Matches the WS_VISIBLE entry produced by the same all-bits test in GetStyles.
                if (s == PlatformInvoke.CoreDll.WindowStyles.WS_VISIBLE) {
                    return true;
                }
            }
            return false;
        }		
    }
}
