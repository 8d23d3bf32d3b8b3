/*
 * Round-trips DynoLib's settings helpers through a theme file and through the registry, checking
 * placeholder expansion, line skipping, the autostart flag and start-up link, the soft key
 * entries, and a registry copy of the default theme. Parallel runs are turned off for the whole
 * assembly, since tests across these files share registry keys and process-wide environment
 * variables.
 */
using System.Collections;
using System.IO;
using DynoLib;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dynamo3.Tests
{
	public class ThemeFileTests
	{
		[Fact]
		public void LoadFileSettingsReadsWhatSaveFileSettingsWrote()
		{
			string file = Path.GetTempFileName();
			Hashtable theme = new Hashtable();
			theme["close image"] = "IMAGEDIR" + "close.png";
			theme["background color"] = "0,0,0";
			Helpers.SaveFileSettings(theme, file);
			// The appended lines test the reader: the comment, the line without '=' and the line
			// with two are dropped, and the later background colour replaces the saved one, with
			// the spaces around '=' trimmed.
			File.AppendAllText(file, "// comment=skipped\nno separator\na=b=c\nbackground color = 1,2,3\ntheme=THEMEDIR|DYNODIR\n");

			Hashtable read = Helpers.LoadFileSettings(file);

			string dir = Helpers.ExecutingDir();
			Assert.Equal(3, read.Count);
			Assert.Equal(dir + "images\\close.png", read["close image"]);
			Assert.Equal("1,2,3", read["background color"]);
			// IMAGEDIR and THEMEDIR expand to the images and themes folders under the executable's
			// folder, and DYNODIR to that folder itself.
			Assert.Equal(dir + "themes\\|" + dir, read["theme"]);
			// A missing file gives an empty table rather than an error.
			Assert.Empty(Helpers.LoadFileSettings(file + ".missing"));
		}
	}

	// On the registry of tests/run, in a temporary folder.
	public class RegistryTests
	{
		[Fact]
		public void AutostartStoresTheFlagAndWritesTheStartUpLink()
		{
			// Points the start-up folder entry at a fresh temporary folder, so the link is written
			// there.
			string startUp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			RegistryKey folders = Registry.LocalMachine.CreateSubKey(@"Explorer\Shell Folders");
			folders.SetValue("StartUp", startUp);
			folders.Close();
			string link = Path.Combine(startUp, "dynamo.lnk");

			Helpers.SetAutostart(true);

			Assert.Equal("1", Registry.LocalMachine.OpenSubKey(@"Software\LanroliaSoftware\Dynamo2b").GetValue("autostart"));
			Assert.StartsWith("260#\"" + Helpers.ExecutingDir(), File.ReadAllText(link));
			Assert.True(Helpers.GetAutostart());

			Helpers.SetAutostart(false);

			Assert.Equal("0", Registry.LocalMachine.OpenSubKey(@"Software\LanroliaSoftware\Dynamo2b").GetValue("autostart"));
			Assert.False(File.Exists(link));
			Assert.False(Helpers.GetAutostart());

			// Without the Shell Folders key the link is looked for in \Windows\StartUp.
			Registry.LocalMachine.DeleteSubKeyTree(@"Explorer\Shell Folders");
			Helpers.SetAutostart(false);
			Assert.False(Helpers.GetAutostart());
		}

		[Fact]
		public void GrabPhoneSoftKeyWritesTheHomeAndTodayKeys()
		{
			Helpers.GrabPhoneSoftKey(true);

			foreach (string keys in new[] { "Home", "Today" }) {
				RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\" + keys + @"\Keys\113");
				Assert.Equal("Dynamo", key.GetValue("Default"));
				Assert.Equal(Helpers.ExecutingDir() + "dynamo3.exe", key.GetValue("Open"));
			}
		}

		[Fact]
		public void RegistrySettingsKeepATable()
		{
			// This is deleted without throwing if absent, so the settings start out missing.
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\LanroliaSoftware\Dynamo2", false);
			Assert.False(Helpers.RegSettingsExist());
			Hashtable table = Helpers.LoadFileSettings(Helpers.ExecutingDir() + @"themes\Default.txt");

			Helpers.SaveRegSettings(table);

			Assert.True(Helpers.RegSettingsExist());
			Assert.Equal(table, Helpers.LoadRegSettings());
		}
	}
}
