/*
 * Tests Helpers, RunningProgram, KeyCatcher and DrawingWrapper directly, without the form. Each
 * test builds a simulated desktop with Device.Desktop, one string per window, listed front to
 * back. Device.Titles reads back the current window order.
 */
using System;
using System.Drawing;
using DynoLib;
using OpenNETCF.Win32;
using Xunit;

namespace Dynamo3.Tests
{
	public class WindowTests
	{
		[Fact]
		public void GetAllWindowsWalksTheZOrderThatSetForegroundWindowChanges()
		{
			// Tasks has style 0 and is hidden, yet it is still listed, so the order covers hidden
			// windows too. Bringing Tasks to the front leaves the others in their order behind it.
			Device.Desktop("Calendar|0x10000000|0|1|11|0|0|1|ff0000", "Notes|0x10000000|0|2|12|0|0|1|00ff00", "Tasks|0|0|3|13|0|0|1|0000ff");
			Assert.Equal(new[] { "Calendar", "Notes", "Tasks" }, Device.Titles());

			Win32Window.SetForegroundWindow(Device.Window("Tasks"));

			Assert.Equal(new[] { "Tasks", "Calendar", "Notes" }, Device.Titles());
			Assert.Equal(Device.Window("Tasks"), Helpers.GetForegroundWindow());
		}

		[Fact]
		public void CaptureAndDisplayKeepVisibleEnabledWindowsOnly()
		{
			Device.Desktop("Notes|0x10000000|0|1|11|0|0|1|0", "Hidden|0|0|2|12|0|0|1|0",
				"Disabled|0x18000000|0|3|13|0|0|1|0", "Dialog|0x10400000|0|4|14|0|0|1|0",
				"Captioned|0x10C00000|0|5|15|0|0|1|0", "Tray|0x10000000|0x08000000|6|16|0|0|1|0",
				"iTask|0x10000000|0|7|17|0|0|1|0", "Popup|0x90800000|0|8|18|0|0|1|0");

			// Capture keeps plain visible windows and popups. It rejects windows that are hidden
			// or disabled, have a dialog frame or caption, carry extended style 0x08000000, or are
			// titled iTask.
			Assert.True(Helpers.WeWantCapture(Device.Window("Notes")));
			Assert.True(Helpers.WeWantCapture(Device.Window("Popup")));
			foreach (string title in new[] { "Hidden", "Disabled", "Dialog", "Captioned", "Tray", "iTask" })
				Assert.False(Helpers.WeWantCapture(Device.Window(title)), title);

			// Display is looser than capture: a visible dialog counts, but hidden or disabled
			// windows still do not.
			Assert.True(Helpers.WeWantDisplay(Device.Window("Dialog")));
			Assert.False(Helpers.WeWantDisplay(Device.Window("Hidden")));
			Assert.False(Helpers.WeWantDisplay(Device.Window("Disabled")));
		}

		[Fact]
		public void SystemProgramsAndWindowsThatCantClose()
		{
			Device.Desktop("Desktop|0x10000000|0|1|11|0|0|1|0", "ActiveSync|0x10000000|0|2|12|0|0|1|0",
				"|0x12000000|0|3|13|0|0|1|0", "|0x10000000|0|4|14|0|0|1|0", "Programs|0x10000000|0|5|15|0|0|1|0",
				"Notes|0x10000000|0|6|16|0|0|1|0");
			IntPtr[] all = Helpers.GetAllWindows(Device.NotTheDevices);

			// Desktop, ActiveSync and the untitled 0x12000000 window cannot be closed. Desktop,
			// both untitled windows and Programs count as system programs, while ActiveSync and
			// Notes do not.
			Assert.Equal(new[] { false, false, false, true, true, true }, Array.ConvertAll(all, Helpers.CanClose));
			Assert.Equal(new[] { true, false, true, true, true, false },
				Array.ConvertAll(all, w => Helpers.SystemProgram(new RunningProgram(w))));
		}

		[Fact]
		public void TopMostWindows()
		{
			Device.Desktop("Notes|0x10000000|0|1|11|0|0|1|0", "Clock|0x10000000|0x8|2|12|0|0|1|0");
			IntPtr notes = Device.Window("Notes"), clock = Device.Window("Clock");

			// Clock's extended style 0x8 makes it the topmost window found for Notes. With a
			// single window, none is found.
			Assert.Equal(clock, Helpers.GetTopMost(notes));
			Assert.False(Helpers.IsTopMost(notes));
			Assert.True(Helpers.IsTopMost(clock));

			Device.Desktop("Notes|0x10000000|0|1|11|0|0|1|0", "Clock|0x10000000|0x08000008|2|12|0|0|1|0");
			Assert.False(Helpers.IsTopMost(Device.Window("Notes")));
			Device.Desktop("Notes|0x10000000|0|1|11|0|0|1|0");
			Assert.Equal(IntPtr.Zero, Helpers.GetTopMost(Device.Window("Notes")));
		}

		[Fact]
		public void CloseProgramClosesPopupsHidesShellWindowsAndClosesSameTitledSiblings()
		{
			Device.Desktop("Reminder|0x90000000|0|1|11|0|0|1|0", "Viewer|0x10000000|0|2|12|0|0|0|0",
				"Programs|0x10000000|0|3|13|0|0|1|0", "Notes|0x10000000|0|4|14|0|0|1|0",
				"Notes|0x10000000|0|5|15|0|0|1|0", "Calendar|0x10000000|0|6|16|0|0|1|0",
				"Desktop|0x10000000|0|7|17|0|0|1|0", "ActiveSync|0x10000000|0|8|18|0|0|1|0");
			IntPtr[] all = Helpers.GetAllWindows(Device.NotTheDevices);

			// The popup Reminder is closed outright.
			Assert.True(Helpers.CloseProgram(all[0]));
			Assert.False(Device.Alive(all[0]));

			// Viewer and Programs report success but stay alive, only hidden from display.
			Assert.True(Helpers.CloseProgram(all[1]));
			Assert.True(Helpers.CloseProgram(all[2]));
			Assert.True(Device.Alive(all[1]) && Device.Alive(all[2]));
			Assert.False(Helpers.WeWantDisplay(all[1]) || Helpers.WeWantDisplay(all[2]));

			// Closing the second Notes also closes the first, which has the same title but a
			// different process.
			Assert.True(Helpers.CloseProgram(all[4]));
			Assert.False(Device.Alive(all[3]) || Device.Alive(all[4]));

			// Desktop and ActiveSync refuse to close and report false.
			Assert.False(Helpers.CloseProgram(all[6]));
			Assert.False(Helpers.CloseProgram(all[7]));
			Assert.Equal(new[] { "Viewer", "Programs", "Calendar", "Desktop", "ActiveSync" }, Device.Titles());
		}

		[Fact]
		public void CaptureScreenGivesTheFrontWindowsColour()
		{
			Device.Desktop("Hidden|0|0|1|11|0|0|1|ffffff", "Notes|0x10000000|0|2|12|0|0|1|4060c0");

			// Every pixel takes the colour of the front visible window (Notes), not the hidden
			// white one. A width of 5 is rejected with ArgumentException.
			Bitmap shot = Helpers.CaptureScreen(6, 3);

			Assert.Equal(new Size(6, 3), shot.Size);
			Assert.Equal(Color.FromArgb(0x40, 0x60, 0xc0), shot.GetPixel(5, 2));
			Assert.Throws<ArgumentException>(() => Helpers.CaptureScreen(5, 3));

			// Each capture gives back the device's DCs and DIB section, so the snapshot timer can
			// go on capturing.
			for (int i = 0; i < 40; i++)
				shot = Helpers.CaptureScreen(6, 3);
			Assert.Equal(Color.FromArgb(0x40, 0x60, 0xc0), shot.GetPixel(0, 0));

			// The file holds rows of three bytes a pixel, padded to four bytes.
			byte[] file = DrawingWrapper.CreateBitmap(6, 3, new byte[54], DrawingWrapper.GetOurNiceBitmap(6, 3));
			// Each row holds 6 pixels of 3 bytes, 18 bytes padded to 20. Three rows make 60 bytes,
			// and with the 14-byte file header and 40-byte info header the file is 114 bytes. That
			// total is also stored at offset 2, as a BMP file header requires.
			Assert.Equal(14 + 40 + 20 * 3, file.Length);
			Assert.Equal(file.Length, BitConverter.ToInt32(file, 2));
		}

		[Fact]
		public void RunningProgramReadsItsWindowAndComparesByHandle()
		{
			Device.Desktop("Notes|0x10000000|0|42|4242|0|0|1|0", "Calendar|0x10000000|0|43|4343|0|0|1|0");

			RunningProgram notes = new RunningProgram(Device.Window("Notes"));

			// Title, process id (42) and thread id (4242) come from the window's desktop entry.
			Assert.Equal("Notes", notes.Title);
			Assert.Equal(42u, notes.pid);
			Assert.Equal(4242u, notes.threadid);
			// Equality compares handles, and == and != treat null on either side without throwing.
			Assert.True(notes == new RunningProgram(Device.Window("Notes")));
			Assert.True(notes != new RunningProgram(Device.Window("Calendar")));
			Assert.False(notes == null);
			RunningProgram none = null;
			Assert.True(none == null);
			Assert.False(none != null);
		}

		[Fact]
		public void KeysFollowTheKeysFile()
		{
			Device.Keys(91, 120, 195);
			Assert.True(KeyCatcher.IsKeyDown(195));
			Assert.False(KeyCatcher.IsKeyDown(121));
			// With keys 91, 120 and 195 down, the down key reported is 120. With no key down, it
			// is -1.
			Assert.Equal(120, KeyCatcher.GetDownKey());

			Device.Keys();
			Assert.Equal(-1, KeyCatcher.GetDownKey());
		}

		[Fact]
		public void InputPanelShowsAndHides()
		{
			// Showing and hiding the input panel both report success, as does HideInput.
			Assert.True(Helpers.ShowInput(true));
			Assert.True(Helpers.ShowInput(false));
			Assert.True(Helpers.HideInput(Device.NotTheDevices));
		}
	}
}
