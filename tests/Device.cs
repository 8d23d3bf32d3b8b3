using System;
using System.IO;
using DynoLib;

namespace Dynamo3.Tests
{
	// Sets up the coredll stand-in's device: its desktop and its held keys, in files it reads again
	// when they change.
	static class Device
	{
		static readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dynamo3-device-" + Guid.NewGuid())).FullName;
		public static readonly IntPtr NotTheDevices = new IntPtr(0x1234);

		// Each line: title|style|extended style|process id|thread id|parent line|control id|has a window procedure|colour
		public static void Desktop(params string[] windows)
		{
			string file = Path.Combine(dir, "desktop.txt");
			// A new first line each time: a desktop written again starts the device afresh.
			File.WriteAllText(file, "# " + Guid.NewGuid() + "\n" + string.Join("\n", windows) + "\n");
			Environment.SetEnvironmentVariable("COREDLL_DESKTOP", file);
		}

		public static string KeysFile
		{
			get { return Path.Combine(dir, "keys"); }
		}

		public static void Keys(params int[] held)
		{
			File.WriteAllText(KeysFile, string.Join("\n", held) + "\n");
			Environment.SetEnvironmentVariable("COREDLL_KEYS", KeysFile);
		}

		public static IntPtr Window(string title)
		{
			foreach (IntPtr hWnd in Helpers.GetAllWindows(NotTheDevices))
				if (Helpers.GetWindowName(hWnd) == title)
					return hWnd;
			return IntPtr.Zero;
		}

		public static string[] Titles()
		{
			IntPtr[] all = Helpers.GetAllWindows(NotTheDevices);
			return Array.ConvertAll(all, Helpers.GetWindowName);
		}

		public static bool Alive(IntPtr hWnd)
		{
			return OpenNETCF.Win32.Win32Window.GetWindow(hWnd, OpenNETCF.Win32.GW.HWNDFIRST) != IntPtr.Zero;
		}
	}
}
