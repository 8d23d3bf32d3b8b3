using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DynoLib;
using OpenNETCF.Windows.Forms;

namespace Dynamo3.Tests
{
	// Dynamo3's form, with its handlers raised as the device raises them, run as Program runs it.
	class Switcher : DynamoForm
	{
		static Switcher()
		{
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
		}

		[DllImport("coredll")]
		static extern uint RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint key);

		[DllImport("coredll")]
		static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		// Whether the device holds hot key 195 for a window, as the form registers it.
		public static bool HotKeyTaken()
		{
			if (RegisterHotKey(Device.NotTheDevices, 195, 8, 195) == 0)
				return true;
			UnregisterHotKey(Device.NotTheDevices, 195);
			return false;
		}

		// Runs a new form under Application2.Run, as Program does, and the test in its loop once
		// the form has hidden itself at start; Exit then ends the loop.
		public static void Run(Action<Switcher> test)
		{
			Switcher form = new Switcher();
			Exception error = null;
			System.Windows.Forms.Timer start = new System.Windows.Forms.Timer();
			start.Tick += delegate {
				start.Dispose();
				try {
					Xunit.Assert.True(WaitFor(() => form.activations > 0 && !form.Visible), "the form hides at start");
					test(form);
				} catch (Exception e) {
					error = e;
				}
				form.Menu.MenuItems[0].PerformClick();
			};
			start.Start();
			// The pointer rests in a corner where no tile lies, so that it points at none.
			Cursor.Position = new Point(Screen.PrimaryScreen.Bounds.Right - 1, Screen.PrimaryScreen.Bounds.Bottom - 1);
			Application2.Run(form);
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		int activations;

		protected override void OnActivated(EventArgs e)
		{
			activations++;
			base.OnActivated(e);
		}

		public static bool WaitFor(Func<bool> condition)
		{
			for (DateTime end = DateTime.Now.AddSeconds(5); !condition(); Thread.Sleep(10)) {
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
			}
			return true;
		}

		public static void Pump(int milliseconds)
		{
			for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(10))
				Application.DoEvents();
		}

		// Shows the grid, as the second activation does.
		public void ShowGrid()
		{
			OnActivated(EventArgs.Empty);
			Pump(500);
		}

		// Tile i of n, as SnapshotPlacer lays them inside the form's borders.
		Rectangle Placement(int i, int n)
		{
			return SnapshotPlacer.GetPlacements(n, this.Width - 4, this.Height - 4)[i];
		}

		public Point Tile(int i, int n)
		{
			Rectangle tile = Placement(i, n);
			return new Point(tile.X + tile.Width / 2, tile.Y + tile.Height / 2);
		}

		// A point inside the close box of tile i of n, at the top right corner of its snapshot.
		public Point CloseBox(int i, int n)
		{
			Rectangle tile = Placement(i, n);
			return new Point(tile.Right - 7, tile.Top + 10);
		}

		public void PointAt(Point p)
		{
			OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
		}

		public void Tap(Point p)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
			OnMouseDown(e);
			OnMouseMove(e);
			OnMouseUp(e);
			OnClick(EventArgs.Empty);
		}

		public void Hold(Keys key)
		{
			OnKeyDown(new KeyEventArgs(key));
		}

		public void Release(Keys key)
		{
			OnKeyUp(new KeyEventArgs(key));
		}

		public void Press(Keys key)
		{
			Hold(key);
			Release(key);
		}

		// What the form shows at a point of its client area.
		public Color Pixel(Point p)
		{
			using (Bitmap b = new Bitmap(1, 1)) {
				using (Graphics g = Graphics.FromImage(b))
					g.CopyFromScreen(PointToScreen(p), Point.Empty, b.Size);
				return b.GetPixel(0, 0);
			}
		}

		// The text of the first message box that the action shows; a timer reads and closes each.
		public static string MessageBoxText(Action action)
		{
			string text = null;
			System.Windows.Forms.Timer reader = new System.Windows.Forms.Timer();
			reader.Interval = 100;
			reader.Tick += delegate {
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == "MessageBoxForm") {
						if (text == null)
							text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
						f.Close();
						return;
					}
			};
			reader.Start();
			action();
			reader.Dispose();
			return text;
		}
	}
}
