/*
 * Drives the Dynamo3 switcher form through Switcher.Run on a simulated device desktop and checks
 * what it draws by sampling its pixels. It also checks what it does to the windows and the
 * foreground. The constructor resets the keys and lays out the same five windows before every
 * test. RunShown waits for the start-up sweep to finish and shows the grid before handing the form
 * to a test. Tiles and Selected find the highlighted tile by comparing a pixel of each tile
 * against an earlier sample.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DynoLib;
using Microsoft.Win32;
using OpenNETCF.Win32;
using Xunit;

namespace Dynamo3.Tests
{
	// Dynamo3's jobs on a device with Calendar in front, then Notes and Tasks: the form sweeps
	// them at start and its snapshot timer captures Calendar, so the tiles are Calendar (its
	// colour), Tasks and Notes (the blank placeholder).
	public class SwitchingTests
	{
		/// <summary>
		/// Red and Green are the colours Calendar (c04040) and Notes (40a040) paint on the
		/// simulated screen; Blank is the white of a tile that has no snapshot.
		/// </summary>
		static readonly Color Red = Color.FromArgb(0xc0, 0x40, 0x40), Green = Color.FromArgb(0x40, 0xa0, 0x40), Blank = Color.FromArgb(255, 255, 255);
		/// <summary>
		/// Colours a tile shows under the pointer, and a close box shows while pressed.
		/// </summary>
		static readonly Color Highlight = Color.FromArgb(179, 179, 255), Pressed = Color.FromArgb(90, 90, 90);

		/// <summary>
		/// Windows are listed front to back as title, style, extended style, process id, thread id,
		/// further fields and the colour the window paints. Notes Options shares process 2 and
		/// thread 12 with Notes, and closing Notes also removes it. Notes Options and MS_SIPBUTTON
		/// never get tiles of their own: the tests expect three tiles from five windows.
		/// </summary>
		static void Desktop(string calendarColour)
		{
			Device.Desktop("Calendar|0x10000000|0|1|11|0|0|1|" + calendarColour, "Notes|0x10000000|0|2|12|0|0|1|40a040",
				"Tasks|0x10000000|0|3|13|0|0|1|e0c040", "Notes Options|0|0|2|12|0|0|1|ffffff",
				"MS_SIPBUTTON|0x10000000|0x08000008|4|14|0|0|1|303030");
		}

		/// <summary>
		/// xUnit builds a new instance for every test, so each one starts with no key down and a
		/// red Calendar in front.
		/// </summary>
		public SwitchingTests()
		{
			Device.Keys();
			Desktop("c04040");
		}

		static void RunShown(Action<Switcher> test)
		{
			// The title is waited for before ShowGrid because the sweep of the three programs runs
			// after the form starts; the tests treat the title "3" as the sign that the sweep has
			// finished.
			Switcher.Run(form => {
				Assert.True(Switcher.WaitFor(() => form.Text == "3"));
				form.ShowGrid();
				test(form);
			});
		}

		// An off-centre point of each tile, where the highlight shows.
		static Color[] Tiles(Switcher form, int count)
		{
			Color[] shown = new Color[count];
			for (int i = 0; i < count; i++)
				shown[i] = form.Pixel(form.Tile(i, count) - new Size(40, 40));
			return shown;
		}

		// The one tile that shows otherwise than before: the highlighted one; or -1.
		static int Selected(Switcher form, Color[] before)
		{
			// This relies on the highlight changing exactly one tile's sample; with nothing
			// highlighted, every sample matches and the result is -1.
			Color[] now = Tiles(form, before.Length);
			for (int i = 0; i < now.Length; i++)
				if (now[i] != before[i])
					return i;
			return -1;
		}

		[Fact]
		public void FirstStartStoresTheThemeInTheRegistryLaterStartsReadIt()
		{
			// Both keys are deleted with throwOnMissingSubKey false, so the run below counts as a
			// first start whether or not they existed.
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\LanroliaSoftware\Dynamo2", false);
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\CylaLor", false);

			Switcher.Run(form => {
				// The 14 entries of the default theme file must be exactly what the first start
				// wrote to the registry.
				Hashtable theme = Helpers.LoadFileSettings(Helpers.ExecutingDir() + @"themes\Default.txt");
				Assert.Equal(14, theme.Count);
				Assert.Equal(theme, Helpers.LoadRegSettings());
				Assert.True(Switcher.HotKeyTaken());
			});

			// The registry copy is edited after the first run has ended. A second start that
			// paints (0,128,0) therefore proves it read the registry, not the theme file.
			Hashtable settings = Helpers.LoadRegSettings();
			settings["background color"] = "0,128,0";
			Helpers.SaveRegSettings(settings);
			RunShown(form => {
				Assert.Equal(Color.FromArgb(0, 128, 0), form.Pixel(new Point(1, 1)));
				// Only the program in front is captured, so the other two tiles stay blank.
				Assert.Equal(Blank, form.Pixel(form.Tile(1, 3)));
				Assert.Equal(Blank, form.Pixel(form.Tile(2, 3)));
			});
		}

		[Fact]
		public void SnapshotTimerCapturesTheProgramInFront()
		{
			RunShown(form => {
				Assert.Equal(Red, form.Pixel(form.Tile(0, 3)));
				Assert.Equal(Color.FromArgb(196, 132, 132), form.Pixel(form.CloseBox(0, 3)));

				// Notes is brought to the front and the form is hidden. After 800 ms of pumping,
				// the snapshot timer has captured Notes: Notes now fills tile 0 in green, and
				// Calendar moves to tile 1 with its earlier red snapshot.
				Win32Window.SetForegroundWindow(Device.Window("Notes"));
				form.Visible = false;
				Assert.True(Switcher.WaitFor(() => Helpers.GetForegroundWindow() == Device.Window("Notes")));
				Switcher.Pump(800);
				form.ShowGrid();

				Assert.Equal("3", form.Text);
				Assert.Equal(Green, form.Pixel(form.Tile(0, 3)));
				Assert.Equal(Red, form.Pixel(form.Tile(1, 3)));
			});
		}

		[Fact]
		public void PointingHighlightsATileWithItsTitleAndPressesItsCloseBox()
		{
			RunShown(form => {
				Point tile = form.Tile(1, 3);
				form.PointAt(tile);

				Assert.Equal(Highlight, form.Pixel(new Point(tile.X - 40, tile.Y - 40)));
				// The title band sits just above the tile's reference point, lighter than the
				// highlight.
				Assert.Equal(Color.FromArgb(232, 232, 255), form.Pixel(new Point(tile.X, tile.Y - 9)));
				bool text = false;
				// The 30 pixels across the reference row are scanned, and any red channel below
				// 100 counts as dark title text.
				for (int x = -15; x < 15; x++)
					text |= form.Pixel(new Point(tile.X + x, tile.Y)).R < 100;
				Assert.True(text);

				form.PointAt(form.CloseBox(1, 3));
				Assert.Equal(Pressed, form.Pixel(form.CloseBox(1, 3)));
			});
		}

		[Fact]
		public void TapOnATileSwitchesToItsProgram()
		{
			RunShown(form => {
				// Tile 1 is Tasks, so tapping it must bring Tasks to the front and hide the
				// switcher.
				form.Tap(form.Tile(1, 3));

				Assert.Equal(Device.Window("Tasks"), Helpers.GetForegroundWindow());
				Assert.False(form.Visible);
			});
		}

		[Fact]
		public void TapOnACloseBoxClosesItsProgramAndTheRestMove()
		{
			RunShown(form => {
				IntPtr notes = Device.Window("Notes"), options = Device.Window("Notes Options");

				// Closing tile 2 (Notes) also removes Notes Options, which shares its process. The
				// 500 ms pump lets the grid rebuild, leaving two tiles: red Calendar and blank
				// Tasks.
				form.Tap(form.CloseBox(2, 3));
				Switcher.Pump(500);

				Assert.False(Device.Alive(notes) || Device.Alive(options));
				Assert.Equal(new[] { "Calendar", "Tasks", "MS_SIPBUTTON" }, Device.Titles());
				Assert.Equal(Red, form.Pixel(form.Tile(0, 2)));
				Assert.Equal(Blank, form.Pixel(form.Tile(1, 2)));
			});
		}

		[Fact]
		public void KeysSelectATileAndEnterSwitchesToIt()
		{
			RunShown(form => {
				// The samples are taken before any key is pressed, so Selected reports whichever
				// tile the keys highlight afterwards.
				Color[] plain = Tiles(form, 3);
				form.Press(Keys.Up);
				Assert.Equal(0, Selected(form, plain));
				form.Press(Keys.Right);
				Assert.Equal(1, Selected(form, plain));
				// Digit keys pick tiles counting from one: 3 selects index 2.
				form.Press(Keys.D3);
				Assert.Equal(2, Selected(form, plain));
				form.Press(Keys.Up);
				Assert.Equal(0, Selected(form, plain));
				// Left from tile 0 wraps round to the last tile, 2.
				form.Press(Keys.Left);
				Assert.Equal(2, Selected(form, plain));
				Assert.Equal("Options will activate here", Switcher.MessageBoxText(() => form.Press(Keys.D0)));

				form.Press(Keys.Return);
				Assert.Equal(Device.Window("Notes"), Helpers.GetForegroundWindow());
			});
		}

		[Fact]
		public void HoldingAKeyClosesTheSelectedProgram()
		{
			RunShown(form => {
				// Down selects tile 0 and holding Right moves to tile 1, Tasks. A 200 ms hold
				// released before the pause closes nothing.
				form.Press(Keys.Down);
				form.Hold(Keys.Right);
				Switcher.Pump(200);
				form.Release(Keys.Right);
				Switcher.Pump(600);
				Assert.Equal(new[] { "Calendar", "Notes", "Tasks", "Notes Options", "MS_SIPBUTTON" }, Device.Titles());

				// 0 shows its message and closes nothing, though its release goes to the box; Tasks
				// stays in the list and selected, for the hold below.
				Assert.Equal("Options will activate here", Switcher.MessageBoxText(() => form.Hold(Keys.D0)));
				Switcher.Pump(600);
				Assert.Equal(new[] { "Calendar", "Notes", "Tasks", "Notes Options", "MS_SIPBUTTON" }, Device.Titles());

				// Held through 800 ms of pumping, the key closes the selected Tasks, and only
				// Tasks.
				form.Hold(Keys.Right);
				Switcher.Pump(800);

				Assert.Equal(new[] { "Calendar", "Notes", "Notes Options", "MS_SIPBUTTON" }, Device.Titles());
			});
		}

		[Fact]
		public void HotKeyShowsTheSwitcherWithAFreshSnapshotAndExitReleasesIt()
		{
			Switcher.Run(form => {
				Assert.True(Switcher.WaitFor(() => form.Text == "3"));
				// Calendar now paints green, so a green tile 0 after the hot key proves a new
				// snapshot was taken.
				Desktop("40a040");

				// Marking key 195 as down is what the form takes as its hot key.
				Device.Keys(195);

				Assert.True(Switcher.WaitFor(() => form.Visible));
				Switcher.Pump(500);
				Assert.Equal(Green, form.Pixel(form.Tile(0, 3)));
			});
			// Once Run has returned, the hot key must be free again.
			Assert.False(Switcher.HotKeyTaken());
		}

		[Fact]
		public void SelectedDetailTellsTheSelectedWindow()
		{
			RunShown(form => {
				// Down selects tile 0, Calendar, whose details the first Tools entry reports.
				form.Press(Keys.Down);
				MenuItem tools = form.Menu.MenuItems[1];

				string detail = Switcher.MessageBoxText(() => tools.MenuItems[0].PerformClick());

				// 268435456 is 0x10000000, which the detail names as VISIBLE.
				Assert.Equal(Device.Window("Calendar") + "\nCalendar\nStyle: 268435456\nStyles: VISIBLE\nExStyles\nParent: 0\nName: Calendar\nSystem: False", detail);
			});
		}

		[Fact]
		public void ScreenWithoutAPlaceholderIsUnsupported()
		{
			// Screen's private bounds field is overwritten to fake a 200×200 screen; the finally
			// block puts the real value back for later tests.
			FieldInfo bounds = typeof(Screen).GetField("bounds", BindingFlags.NonPublic | BindingFlags.Instance);
			object real = bounds.GetValue(Screen.PrimaryScreen);
			bounds.SetValue(Screen.PrimaryScreen, new Rectangle(0, 0, 200, 200));
			try {
				Switcher form = null;
				Assert.Equal("Unsupported screen resolution", Switcher.MessageBoxText(() => form = new Switcher()));
				// The keys hooked for the new form's handle are unhooked, so they do not outlive
				// this test.
				KeyCatcher.UnhookAllKeys(form.Handle);
			} finally {
				bounds.SetValue(Screen.PrimaryScreen, real);
			}
		}
	}
}
