using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using DynoLib;
using OpenNETCF.Win32;
using System.Windows.Forms;

namespace Dynamo3
{
	public class DynamoForm : System.Windows.Forms.Form
	{
		private MenuItem exitMenuItem;
		/// <summary>
		/// Used both to measure a title in OnMouseMove and to draw it, so the box size always
		/// matches the drawn text.
		/// </summary>
		private static Font TEXT_BOX_FONT = new Font("Arial",12,FontStyle.Bold);//try to calculate these automatically
		/// <summary>
		/// Folder of the running assembly's first module; loadSettings compares it with the stored
		/// location value.
		/// </summary>
		private static string startDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		private static Pen TEXT_BOX_OUTLINE_PEN = new Pen(Color.LightBlue);
		private Point mouseDown = new Point(0,0);
		private Point mouseUp = new Point(0,0);
		private const int HOR_BORDER = 2;
		private const int VER_BORDER = 2;
		private const byte TEXT_BUFFER = 10;//pixels around the text
		private const bool TEXT_BOX_OUTLINE = false;
		private const bool TEXT_NAME = true;
		private const bool SWEEP_ALL_AT_START = true;
		/// <summary>
		/// Blend factor passed to DrawingWrapper.DrawAlphaBitmap when the close boxes are laid over
		/// the grid.
		/// </summary>
		private const double CLOSE_BOX_ALPHA=0.5;
		private const int	DEFAULT_HOTKEY = 195;
		private const int	DEFAULT_SPEED = 5;
		/// <summary>
		/// Last result of MouseInClose (1 inside a close box, 2 outside, 0 before any check), kept
		/// so OnMouseMove redraws close boxes only when it changes.
		/// </summary>
		byte inCloseState;
		private ImageAttributes imageAtts = null;//for transparencies
		/// <summary>
		/// Foreground window captured most recently; CalculatePlacements starts this entry at full
		/// screen so it appears to shrink into the grid.
		/// </summary>
		IntPtr lastProgram = System.IntPtr.Zero;
		/// <summary>
		/// Screen-sized image from an embedded resource; every window found at startup shares this
		/// one Bitmap instance as its snapshot.
		/// </summary>
		private Image placeHolder = null;
		private KeyCatcherFilter KeyCatcherFilter;
		private Color backgroundColour;//overriden by settings
		private int highlightAlpha = 0;
		private Color highlightColour;
		private bool boringPaint = false;//just pass paint event
		int snapshotInterval = 5;
		/// <summary>
		/// Starting at long.MaxValue makes the elapsed time negative, so a repeat capture of the
		/// same window is held back until a real snapshot has set this value.
		/// </summary>
		long lastSnapTime = long.MaxValue;
		bool settingKey = false;
		int setWidth = 0;
		int setHeight = 0;
		Brush textBoxBrush = null;
		Image textboxImageFile = null;
		Brush textboxFontBrush = null;
		int textBoxAlpha = 0;
		bool showTitles;
		bool textbox = false;
		bool textboxImageBool = false;
		/// <summary>
		/// Fraction from 0 to 1 derived from the percentage setting; values below 1 shrink each
		/// capture before it is stored.
		/// </summary>
		double snapshotQuality = 1.0;
		bool highlightSelected = false;
		/// <summary>
		/// Divisor for each animation step in MovePoint; a larger value means smaller steps and a
		/// slower animation.
		/// </summary>
		int animationSpeed = 0;
		Image closeImage;
		Image closesImage;
		/// <summary>
		/// Offset and size of the close box relative to a thumbnail's top right corner; the
		/// negative X places the box inside the thumbnail's right edge.
		/// </summary>
		Rectangle closeLocation;
		System.Windows.Forms.Timer snapshotTimer;
		System.Windows.Forms.Timer keyDownTimer;
		Bitmap buffer;	//each frame set up on this
		Bitmap buffer2;	//each frame set up on this
		Bitmap buffer3;	//temp buffer
		/// <summary>
		/// Graphics objects bound to the three buffers; setSize disposes and recreates them
		/// together with their bitmaps.
		/// </summary>
		Graphics bufferG;
		Graphics buffer2G;
		Graphics buffer3G;
		bool activatedOnce = false;
		/// <summary>
		/// Entry whose overlays are currently drawn into buffer2; null when the pointer is over no
		/// thumbnail or a redraw is wanted.
		/// </summary>
		RunningProgram moveDrawProg = null;
		/// <summary>
		/// Index 0 is the most recent entry; list order is also the order of the grid cells and the
		/// reverse of the drawing order.
		/// </summary>
		List<RunningProgram> runningProgs = new List<RunningProgram>(20);
		/// <summary>
		/// Index into runningProgs of the keyboard selection, or -1 when nothing is selected.
		/// </summary>
		int keySelProg = -1;
		IntPtr hWndFrom = System.IntPtr.Zero;
		/// <summary>
		/// Set when the form is activated and cleared by SwitchToProg; OnPaint only animates the
		/// grid while it is true.
		/// </summary>
		bool active = false;
		Hashtable settings;
		int hotkey;

		/// <summary>
		/// Whether the pointer has moved since the last press; OnClick tests the press point when
		/// false and the last move point when true.
		/// </summary>
		bool moved = false;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem toolsMenuItem;
		private System.Windows.Forms.MenuItem selectedDetailMenuItem;
		private System.Windows.Forms.MenuItem allHereMenuItem;
		private System.Windows.Forms.MenuItem allMenuItem;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Settings are read before applySettings parses them, and setSize runs before
		/// SweepAllProgs because it creates the placeholder each swept window uses.
		/// </summary>
		public DynamoForm()
		{
			this.InitializeComponent();
			this.imageAtts = new System.Drawing.Imaging.ImageAttributes();
			// Pixels drawn through imageAtts whose colour equals this key are left transparent,
			// which gives the close images and textbox image their shape.
			this.imageAtts.SetColorKey(Color.FromArgb(255,10,10), Color.FromArgb(255,10,10));
			this.loadSettings();
			this.applySettings();
			this.setSize();
			SweepAllProgs();
		}
		/// <summary>
		/// The key hooks and snapshot timer are shut down before the form closes.
		/// </summary>
		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{
			this.tidyForClose();
			this.Close();
		}

		/// <summary>
		/// Releases the hotkey hook and stops snapshot polling; both were started for the form's
		/// handle and must be undone before exit.
		/// </summary>
		private void tidyForClose(){
			KeyCatcher.UnhookAllKeys(this.Handle);
			this.snapshotTimer.Enabled = false;
        }

		/// <summary>
		/// Timers and the hotkey filter start only once the form and its handle exist.
		/// </summary>
		private void DynamoForm_Load(object sender, System.EventArgs e)
		{
			this.initSnapshotTimer();
			this.initKeyDownTimer();
			this.initHotKey();
		}
		/// <summary>
		/// Takes the settings table from the registry when present, otherwise from the default
		/// theme file, and writes it back so the registry always holds a copy. If the stored
		/// location differs from the current folder, both keys are deleted and the method calls
		/// itself to build everything again; delete failures are ignored.
		/// </summary>
		private void loadSettings()
		{
			if (Helpers.RegSettingsExist()){
				this.settings = Helpers.LoadRegSettings();
			} else {
				this.settings = Helpers.LoadFileSettings(Helpers.ExecutingDir()+@"themes\Default.txt");
			}
			Helpers.SaveRegSettings(this.settings);
			// CreateSubKey opens the key when it exists and creates it otherwise.
			Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\CylaLor\\Dynamo2b");
			string location = (string)hklm.GetValue("location","");
			// An empty location means first use, so the current folder is recorded.
			if (location==""){
				hklm.SetValue("location", startDir);
			} else if (location != startDir){//referenced DLL path is where it exists
				hklm.Close();
				try{
					Microsoft.Win32.Registry.LocalMachine.DeleteSubKey("Software\\CylaLor\\Dynamo2");
				} catch {
				}
				try{
					Microsoft.Win32.Registry.LocalMachine.DeleteSubKey("Software\\CylaLor\\Dynamo2b");
				} catch {
				}
				this.loadSettings();//try again
				return;
			}
			// Values are stored as strings and the defaults are used when absent; int.Parse throws
			// if a stored value is not a number.
			this.hotkey = int.Parse((string)hklm.GetValue("hotkey",""+DynamoForm.DEFAULT_HOTKEY));
			this.animationSpeed = int.Parse((string)hklm.GetValue("speed",""+DynamoForm.DEFAULT_SPEED));
            this.animationSpeed = 15;
			// Writing both values back makes sure the key holds them after every load.
			hklm.SetValue("hotkey", ""+this.hotkey);
			hklm.SetValue("speed", ""+this.animationSpeed);
			hklm.Close();
		}

		/// <summary>
		/// Keeps the speed both in the field and in the registry as a decimal string.
		/// </summary>
		private void SetAnimSpeed(AnimationSpeed speed){
			this.animationSpeed = (int)speed;
			Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\CylaLor\\Dynamo2b");
			hklm.SetValue("speed", ""+this.animationSpeed);
			hklm.Close();
		}

		/// <summary>
		/// Turns the string settings table into colours, brushes, images and numbers; a missing key
		/// gives a null string whose Split or Parse throws. The hotkey hook is cleared and set
		/// again with the current key.
		/// </summary>
		private void applySettings(){
			KeyCatcher.UnhookAllKeys(this.Handle);
			KeyCatcher.HookKey(this.Handle, this.hotkey);
			this.SetAnimSpeed((AnimationSpeed)this.animationSpeed);
			//
			string[] temp = ((string)settings["highlight color"]).Split(',');
			this.highlightColour = Color.FromArgb(int.Parse(temp[0]),int.Parse(temp[1]),int.Parse(temp[2]));
			this.highlightAlpha = int.Parse((string)settings["highlight alpha"]);
			this.textBoxAlpha = int.Parse((string)settings["textbox alpha"]);
			temp = ((string)settings["textbox font color"]).Split(',');
			this.textboxFontBrush = new SolidBrush(Color.FromArgb(int.Parse(temp[0]),int.Parse(temp[1]),int.Parse(temp[2])));
			// Images are loaded from the file paths held in the settings.
			this.textboxImageFile = new Bitmap((string)settings["textbox image file"]);
			temp = ((string)settings["textbox color"]).Split(',');
			this.textBoxBrush = new SolidBrush(Color.FromArgb(int.Parse(temp[0]),int.Parse(temp[1]),int.Parse(temp[2])));
			this.closeImage = new Bitmap((string)settings["close image"]);
			this.closesImage = new Bitmap((string)settings["closes image"]);
			temp = ((string)settings["background color"]).Split(',');
			this.backgroundColour = Color.FromArgb(int.Parse(temp[0]),int.Parse(temp[1]),int.Parse(temp[2]));
			// Interval in seconds, as CheckScreenImage multiplies it by 1000; 0 stops time-based
			// recapture of an unchanged foreground window.
			this.snapshotInterval = int.Parse((string)settings["snapshot rate"]);
			//
			this.textbox = bool.Parse((string)settings["textbox solid"]);
			this.textbox = true;//: all settings not yet applied to textboxes
			this.textboxImageBool = false;
			// bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
			this.highlightSelected = bool.Parse((string)settings["highlight selected"]);
			//
			this.showTitles = bool.Parse((string)settings["show titles"]);
			//
			this.snapshotQuality = int.Parse((string)settings["snapshot quality"])/100.0;
		}
		/// <summary>
		/// Only records where the pointer was released; OnClick reads it later.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e){
			this.mouseUp.X = e.X;
			this.mouseUp.Y = e.Y;
			base.OnMouseUp (e);
		}
		/// <summary>
		/// Each entry's close box is tested before its thumbnail and the first hit ends the search.
		/// For a thumbnail at (10,20,100,75) and a close location of (-30,0,30,30), the close box
		/// is (80,20,30,30), inside the thumbnail's top right, so a tap there closes rather than
		/// switches.
		/// </summary>
		protected override void OnClick(EventArgs e){
			int checkX, checkY;
			if (!this.moved){
				checkX = this.mouseDown.X;
				checkY = this.mouseDown.Y;
			} else {
				checkX = this.mouseUp.X;
				checkY = this.mouseUp.Y;
			}
			Rectangle loc;
			foreach (RunningProgram p in this.runningProgs){
				loc = p.Location;
				Rectangle closeLoc  = new Rectangle(loc.X+loc.Width+this.closeLocation.X,
					loc.Y+this.closeLocation.Y,closeLocation.Width, closeLocation.Height);
				if (closeLoc.Contains(checkX, checkY)){
					this.DoClose(p);
					break;
				} 
				if (p.Location.Contains(checkX, checkY)){
					this.SwitchToProg(p);
					break;
				}
			}
		}
		/// <summary>
		/// Adds every top-level window that passes WeWantCapture and WeWantDisplay, except one with
		/// a single excluded name, without overwriting entries already listed.
		/// </summary>
		private void SweepAllProgs(){
			IntPtr[] allWindows = Helpers.GetAllWindows(this.Handle);
			foreach (IntPtr hWnd in allWindows){
				if(Helpers.WeWantCapture(hWnd) && Helpers.WeWantDisplay(hWnd) && Helpers.GetWindowName(hWnd) != "ActiveSync"){
					RunningProgram r = new RunningProgram(hWnd);
					
					// The cast gives the same Bitmap instance to every swept entry, which is why
					// AddRunningProg checks for sharing before disposing.
					r.Snapshot = (Bitmap)placeHolder;
					this.AddRunningProg(r, false);
				}
			}
		}
		/// <summary>
		/// A new press clears moved so OnClick uses this press point unless the pointer moves.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			this.moved = false;
			this.mouseDown.X = e.X;
			this.mouseDown.Y = e.Y;
			base.OnMouseDown (e);
		}
		/// <summary>
		/// The filter sits in the OpenNETCF message loop and raises HotKeyPressed, which forces a
		/// capture and shows the form.
		/// </summary>
		private void initHotKey(){
			this.KeyCatcherFilter = new KeyCatcherFilter();
			this.KeyCatcherFilter.HotKeyPressed += new HotKeyPressedHandler(this.KeyCatcherFilter_HotKeyPressed);
			OpenNETCF.Windows.Forms.Application2.AddMessageFilter(this.KeyCatcherFilter);
		}

		/// <summary>
		/// Polls every 100 ms; CheckScreenImage decides whether a capture is actually needed.
		/// </summary>
		private void initSnapshotTimer(){
			this.snapshotTimer = new System.Windows.Forms.Timer();
			this.snapshotTimer.Tick += new System.EventHandler(this.snapshotTimer_Tick);
			this.snapshotTimer.Interval = 100;
			this.snapshotTimer.Enabled = true;
		}
		private void snapshotTimer_Tick (object sender, System.EventArgs e){
			this.CheckScreenImage(false);
		}
		/// <summary>
		/// Skips the capture, unless forced, when the window is the one last captured and either
		/// interval is 0 or it has not passed, when WeWantCapture rejects it, or when it is this
		/// form. With a 5 second rate, the same window 3000 ms after its last capture is skipped;
		/// after 6000 ms it is captured again. The capture covers the form's size, is optionally
		/// shrunk, and replaces older entries of the same program.
		/// </summary>
		private void CheckScreenImage(bool force){
			IntPtr newProg = Helpers.GetForegroundWindow();
			if (!force && (newProg == this.lastProgram && (this.snapshotInterval == 0 || Environment.TickCount-this.lastSnapTime < this.snapshotInterval*1000) || !Helpers.WeWantCapture(newProg) || newProg == this.Handle)){ //force gets around this for launches
				return;
			}
			this.lastProgram = newProg;
			RunningProgram p = new RunningProgram(newProg);
			// Gives the window time to come forward and redraw before the screen is copied.
			this.WaitOnProgRedraw(newProg);
			Bitmap image = Helpers.CaptureScreen(this.Width, this.Height);
			// A quality of 1.0 or less than or equal to 0 keeps the full-size image; 0.5 on a
			// 480x640 form gives a 240x320 snapshot.
			if (this.snapshotQuality < 1.0 && this.snapshotQuality > 0.0){
				Bitmap thumbSize = new Bitmap((int)(this.Width*this.snapshotQuality), (int)(this.Height*this.snapshotQuality));
				Graphics thumbG = Graphics.FromImage(thumbSize);
				ImageAttributes atts = new ImageAttributes();

				thumbG.DrawImage(image, new Rectangle(0,0,thumbSize.Width,thumbSize.Height), 0,0, image.Width, image.Height, GraphicsUnit.Pixel, atts);
				atts.Dispose();
				thumbG.Dispose();
				// The full-size capture is disposed once its scaled copy exists.
				image.Dispose();
				image = thumbSize;
			}
			p.Snapshot = image;
			this.lastSnapTime = Environment.TickCount;
			this.AddRunningProg(p, true);
			// The caption shows the number of entries now listed.
			this.Text = ""+this.runningProgs.Count;
		}
		/// <summary>
		/// Stores each edge's total travel from StartLocation to Location; MovePoint divides it by
		/// the speed to get one frame's step. A left edge moving from 120 to 10 gives l = -110.
		/// </summary>
		public void SetDistances(RunningProgram te){
			te.l = te.Location.Left - te.StartLocation.Left;
			te.r = te.Location.Right - te.StartLocation.Right;
			te.t = te.Location.Top - te.StartLocation.Top;
			te.b = te.Location.Bottom - te.StartLocation.Bottom;
		}
		/// <summary>
		/// Show currently running programs, if overwrite is true this means that selecting one will close both
		/// because its a TaskManager.
		/// </summary>
		private void AddRunningProg(RunningProgram rp, bool overwrite){
			// An existing entry becomes a removal candidate when it is not a system program, has
			// the new entry's title, or forms a Programs and Games title pair; a candidate is
			// removed only when it shares the new entry's thread id or is the new window's parent.
			// An empty new title takes the title of the entry it replaces.
			List<RunningProgram> remove = new List<RunningProgram>();

			IntPtr parentWindow = Helpers.GetParentWindow(rp.Hwnd);
			for (int i=0; i<this.runningProgs.Count; i++){
				RunningProgram currentProgram = this.runningProgs[i];
				// When not overwriting, a listed entry equal to rp takes its place as rp, so the
				// listed object is reinserted.
				if (!overwrite && currentProgram == rp){
					rp = currentProgram;
				}
				if (!Helpers.SystemProgram(currentProgram) || rp.Title == currentProgram.Title || //remove all progs of same name, except system : this is the replace when we get same foreground prog
					rp.Title == "Programs" && currentProgram.Title == "Games" ||// keep games and programs seperate
					rp.Title == "Games" && currentProgram.Title == "Programs")// keep games and programs seperate
				{
					if (rp.threadid == currentProgram.threadid || currentProgram.Hwnd == parentWindow){
						if (rp.Title == string.Empty){
							rp.Title = currentProgram.Title;
						}
						remove.Add(currentProgram);
					}
				}
			}
			// Removal is done after the scan so the loop's indices are not disturbed.
			foreach (RunningProgram trem in remove){
				this.runningProgs.Remove(trem);
			}
			// A replaced snapshot is released unless the new entry or one still listed shows it,
			// as the programs found at start share the placeholder.
			foreach (RunningProgram trem in remove){
				if (trem.Snapshot != rp.Snapshot && !this.runningProgs.Exists(delegate(RunningProgram o){ return o.Snapshot == trem.Snapshot; })){
					trem.Snapshot.Dispose();
				}
			}

			// The new entry goes to the front, so it gets the first grid cell and is drawn last,
			// on top of the others.
			this.runningProgs.Insert(0, rp);
		}

		/// <summary>
		/// Blocks the UI thread for up to five 100 ms sleeps, stopping early once the window is in
		/// front, then re-enables the snapshot timer.
		/// </summary>
		private void WaitOnProgRedraw(System.IntPtr prog){
			for (int i = 0; i<5 ; i++){
				Thread.Sleep(100);
				if (Helpers.GetForegroundWindow() == prog){
					break;
				}
			}
			this.snapshotTimer.Enabled = true;
		}

	/// <summary>
	/// Forces a capture of whatever is in front, then shows the form, which raises Activated and
	/// starts the grid animation.
	/// </summary>
	private void KeyCatcherFilter_HotKeyPressed()
	{
		this.CheckScreenImage(true);
		this.Visible = true;
	}
		/// <summary>
		/// Make sure the proggie still exists - not a nice way to do this at all
		/// </summary>
		private void PruneRunningPrograms(){
			// An entry is dropped when its handle no longer yields a window, WeWantDisplay now
			// rejects it, or it is this form; i is stepped back because RemoveAt shifts the next
			// entry into slot i.
			for (int i=0; i<this.runningProgs.Count; i++){
				RunningProgram p = this.runningProgs[i];
				if (Win32Window.GetWindow(p.Hwnd,GW.HWNDFIRST) == System.IntPtr.Zero || !Helpers.WeWantDisplay(p.Hwnd) || p.Hwnd == this.Handle){
					this.runningProgs.RemoveAt(i);//no longer here, forget you ever saw it!
					i--;
				}
			}
		}
		/// <summary>
		/// When the two ratios are equal the else branch runs and recomputes the width to the same
		/// value.
		/// </summary>
		private Size GetFinalScale(Bitmap image, Rectangle dest){
			double xRatio = ((double)dest.Width)/((double)image.Width);
			double yRatio = ((double)dest.Height)/((double)image.Height);
			int finalDstHeight = dest.Height;
			int finalDstWidth = dest.Width;
			if (xRatio < yRatio){
				finalDstHeight = (int)(image.Height*xRatio);
			} else {
				finalDstWidth = (int)(image.Width*yRatio);
			}
			// The result fits the image inside dest while keeping its aspect ratio. For example, a
			// 240x320 image in a 100x100 dest gives xRatio 0.417, not less than yRatio 0.3125, so
			// height is the limit and the size is 75x100.
			return new Size(finalDstWidth, finalDstHeight);
		}
		/// <summary>
		/// Every entry gets the size and in-cell offset of the first entry's scaled snapshot,
		/// centred within its own cell. With a 100x100 cell and a 240x320 snapshot the size is
		/// 75x100 and the offset is (12,0). The empty case returns first because placements[0] is
		/// read.
		/// </summary>
		private void CalculatePlacements(){
			if (this.runningProgs.Count == 0){
				return;
			}
			Rectangle[] placements = SnapshotPlacer.GetPlacements(
				this.runningProgs.Count, this.Width-2*HOR_BORDER, this.Height-2*VER_BORDER);
			RunningProgram o = this.runningProgs[0];
			Size realS = this.GetFinalScale(o.Snapshot, placements[0]);
			int width = realS.Width;
			int height = realS.Height;
			int x = (placements[0].Width - (width))/2;
			int y = (placements[0].Height - (height))/2;
			int itteration=0;
			
			foreach (RunningProgram p in this.runningProgs){
				p.Location = new Rectangle(
					x+placements[itteration].X, //fit it into the block, dont scale
					y+placements[itteration].Y,
					width, //now scale the image to be no bigger than the block
					height		
					);
				if (p.Hwnd == this.lastProgram){
					// The last captured window starts at full screen, so it visibly shrinks into
					// its cell.
					p.CurrentLocation = new Rectangle(0,0,this.Width,this.Height);//start out big for current prog
					p.StartLocation = new Rectangle(0,0,this.Width,this.Height);
				} else {
					// All other entries start as a zero-size point at the form's centre and grow
					// outward.
					p.CurrentLocation = new Rectangle(this.Width/2,this.Height/2,0,0);//null start for all others
					p.StartLocation = new Rectangle(this.Width/2,this.Height/2,0,0);
				}
				this.SetDistances(p);

				itteration++;
			}
		}
		/// <summary>
		/// Each DrawSnaps call draws one animation frame to the screen and the loop runs until
		/// every entry has reached its Location. The settled grid in buffer is then copied to
		/// buffer2, the close images are added and blended with buffer, and the result is shown.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{//use this paint routine to check if we're running a drawing update
			if (this.boringPaint){
				base.OnPaint(e);
				return;
			}
	
			if (this.runningProgs.Count <= 0){
				this.Visible = false;
				return;
			}
			if (!this.active){
				return;
			}
			while (!this.DrawSnaps(e.Graphics));
			Graphics g = this.CreateGraphics();
			Graphics g2 = this.buffer2G;
			g2.DrawImage(this.buffer, 0, 0);
			this.DrawCloseImages(g2, -1,-1);
			DrawingWrapper.DrawAlphaBitmap(this.buffer2, 0, 0, this.Width, this.Height , this.buffer, CLOSE_BOX_ALPHA);//close box alpha

			g.DrawImage(this.buffer2, 0, 0);
			g.Dispose();
		}
		/// <summary>
		/// Draws each closable entry's close image, using the pressed image when (mx,my) lies
		/// inside its box; passing -1,-1 highlights none. The drawn box is shifted one pixel right
		/// and down from the box that OnClick and MouseInClose test.
		/// </summary>
		private void DrawCloseImages(Graphics g, int mx, int my){//mouse x, mouse y
			Image image = this.closeImage;
			Image clickImage = this.closesImage;
			foreach (RunningProgram p in this.runningProgs){
				if (Helpers.CanClose(p.Hwnd)){
					int x = p.Location.X+p.Location.Width+1+this.closeLocation.X;
					int y = p.Location.Y+this.closeLocation.Y+1;
					Rectangle closeLoc  = new Rectangle(x,y,closeLocation.Width-1, closeLocation.Height-1);
					Rectangle dest = new Rectangle(x,y,closeLocation.Width,closeLocation.Height);
					Image im = closeLoc.Contains(mx,my)?clickImage : image;
					g.DrawImage(im, dest, 0, 0, im.Width, im.Height, GraphicsUnit.Pixel, this.imageAtts);
				}
			}			
		}
		/// <summary>
		/// Fits the image in dest with its aspect ratio kept, anchored at dest's top left corner
		/// and shifted by the borders when useborder is true.
		/// </summary>
		private void DrawSingleSnap(Graphics g, Bitmap image, Rectangle dest, bool useborder){
			Size realS = this.GetFinalScale(image, dest);
			Rectangle placeImg;
			if (useborder){
				placeImg = new Rectangle(dest.X+HOR_BORDER, dest.Y+VER_BORDER,
					realS.Width, realS.Height);//use borders
			} else {
				placeImg = new Rectangle(dest.X, dest.Y,
					realS.Width, realS.Height);//dont use borders
			}
			ImageAttributes atts = new ImageAttributes();
			g.DrawImage(image, placeImg, 
				0, 0, image.Width, image.Height, GraphicsUnit.Pixel, atts);
			atts.Dispose();
		}
		private bool DrawSnaps(Graphics g){
			return DrawSnaps(g, false);
		}
		/// <summary>
		/// Draws every entry at its current position into buffer, from the back of the list to the
		/// front, and only then advances it one step, so a frame shows positions from before its
		/// step. Returns false while any entry is still moving; when all have arrived, one more
		/// pass with lastDraw set draws them at their final positions, leaving buffer holding the
		/// settled grid that OnPaint and OnMouseMove copy from.
		/// </summary>
		private bool DrawSnaps(Graphics g, bool lastDraw){
			this.bufferG.Clear(this.backgroundColour);//change to a bg image (wallpaper)?

			for (int i= this.runningProgs.Count-1; i>=0; i--){
				RunningProgram p = this.runningProgs[i];
				this.DrawSingleSnap(this.bufferG, p.Snapshot, p.CurrentLocation, true);
				this.Move(p);
			}
			g.DrawImage(this.buffer, 0,0);//dont need to worry about type now
			foreach (RunningProgram p in this.runningProgs){
				if (p.CurrentLocation != p.Location){
					return false;
				}
			}
			if (!lastDraw){//dont invalidate again
				this.DrawSnaps(g, true);//do it again to be safe on the final pass - double byffered, this fixes close problem movement
			}
			return true;
		}
		/// <summary>
		/// Uses the primary screen's size to pick an embedded image, for example
		/// "Dynamo3.images.240x320.jpg" for a 240x320 screen. Any failure, such as no resource for
		/// that size, ends in the error message box.
		/// </summary>
		private void setSize(){
			try{
				this.setWidth = this.Width;
				this.setHeight = this.Height;
				this.setWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
				this.setHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
				string placeHolderName = "Dynamo3.images."+this.setWidth+"x"+this.setHeight+".jpg";
				this.placeHolder = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(placeHolderName));
				// The buffers of an earlier size are released; the placeholder stays with the
				// programs that show it.
				if (this.buffer != null){
					this.bufferG.Dispose();
					this.buffer2G.Dispose();
					this.buffer3G.Dispose();
					this.buffer.Dispose();
					this.buffer2.Dispose();
					this.buffer3.Dispose();
				}

				// Each buffer is loaded from the same screen-sized image so all three start at the
				// screen's size.
				this.buffer = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(placeHolderName));
				this.buffer2 = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(placeHolderName));
				this.buffer3 = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(placeHolderName));
				this.bufferG = Graphics.FromImage(this.buffer);
				this.buffer2G = Graphics.FromImage(this.buffer2);
				this.buffer3G = Graphics.FromImage(this.buffer3);
				// Forms narrower than 400 pixels get a 15 pixel close box and wider ones get a 30
				// pixel box.
				if (this.Width < 400){
					this.closeLocation = new Rectangle(-15,0,15,15);
				} else {
					this.closeLocation = new Rectangle(-30,0,30,30);
				}
			}catch{
				MessageBox.Show("Unsupported screen resolution", "Screen Error",
					MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Each edge moves on its own and the rectangle is rebuilt from the four new edges.
		/// </summary>
		private void Move(RunningProgram te){
			int newL = MovePoint(te.StartLocation.Left, te.Location.Left, te.CurrentLocation.Left, te.l);
			int newR = MovePoint(te.StartLocation.Right, te.Location.Right, te.CurrentLocation.Right, te.r);
			int newT = MovePoint(te.StartLocation.Top, te.Location.Top, te.CurrentLocation.Top, te.t);
			int newB = MovePoint(te.StartLocation.Bottom, te.Location.Bottom, te.CurrentLocation.Bottom, te.b);
			te.CurrentLocation = new Rectangle(newL, newT, newR-newL, newB-newT);
		}
		/// <summary>
		/// The step is the edge's total travel divided by the speed, with integer division
		/// truncating toward zero; when that gives 0 the edge jumps straight to its end. The result
		/// is clamped so it never passes end in the direction of travel. With start 0, end 100 and
		/// speed 15 the step is 6, giving 6, 12, ... 96, then 102 clamped to 100 on the 17th frame.
		/// </summary>
		private int MovePoint(int start, int end, int cur, int dist){
			
			int newPos = end;
			int remainder = end-cur;
			int controlled = dist/this.animationSpeed;
			
			if (controlled == 0){
				//#fast way to reach about 3 moves close, works well with closed = 1/1.2
				controlled = remainder;
			}
			
			newPos = cur + controlled;
			if (end-start >= 0){
				if (newPos > end){
					newPos = end;
				}
			} else if (end-start < 0 &&
				newPos < end)
			{
				newPos = end;
			}
			return newPos;
		}

		/// <summary>
		/// The first activation only hides the form. Later activations reset the selection, prune
		/// and lay out the entries, call Helpers.ShowInput(false), and allow OnPaint to animate.
		/// </summary>
		private void DynamoForm_Activated (object sender, System.EventArgs e)
		{
			if (!this.activatedOnce){
				this.Visible = false;
				this.activatedOnce = true;
				return;
			}
			
				this.keySelProg = -1;
				this.moveDrawProg = null;
				this.PruneRunningPrograms();
				this.CalculatePlacements();
					Helpers.ShowInput(false);
				this.active = true;
				this.Visible = true;
		}
		/// <summary>
		/// A 500 ms timer, left disabled until a key goes down, so holding a key that long triggers
		/// the tick.
		/// </summary>
		private void initKeyDownTimer(){
			this.keyDownTimer = new System.Windows.Forms.Timer();
			this.keyDownTimer.Interval = 500;
			this.keyDownTimer.Tick += new EventHandler(keyDownTimer_Tick);
		}

		/// <summary>
		/// Buffers are rebuilt only when the form's size differs from the one setSize recorded.
		/// </summary>
		private void DynamoForm_Resize(object sender, System.EventArgs e)
		{
			if (this.Width != this.setWidth || this.Height != this.setHeight){
				this.setSize();
			}
		}

		private void DynamoForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			
		}

		/// <summary>
		/// Disabling itself after one tick makes the timer fire once per key press; KeyUp disables
		/// it earlier when the key is released in time.
		/// </summary>
		private void keyDownTimer_Tick(object sender, EventArgs e){
			if (this.keySelProg >= 0){
				// Runs when a key has been held for 500 ms and closes the selected program.
				this.DoClose(runningProgs[this.keySelProg]);
				this.keySelProg = -1;
			}
			keyDownTimer.Enabled = false;
		}
		/// <summary>
		/// Nothing changes if CloseProgram fails. On success the entry is removed and every other
		/// non-system window on the same thread is closed too. The remaining entries get new cells
		/// sized to their own snapshots and start from where they are now, so Invalidate makes
		/// OnPaint slide them into place.
		/// </summary>
		private void DoClose(RunningProgram rp){
			if (Helpers.CloseProgram(rp.Hwnd)){
				this.runningProgs.Remove(rp);
				IntPtr[] allWindows = Helpers.GetAllWindows(this.Handle);
                foreach (IntPtr hWnd in allWindows)
                {
					RunningProgram r = new RunningProgram(hWnd);
					if (!Helpers.SystemProgram(r) && r.threadid == rp.threadid){
						Helpers.CloseProgram(r.Hwnd);
					}
                }
			} else {
				return;
			}
			Rectangle[] placements = SnapshotPlacer.GetPlacements(this.runningProgs.Count, this.Width-2*DynamoForm.HOR_BORDER, this.Height-2*DynamoForm.VER_BORDER);
			int itt = 0;
			foreach (RunningProgram t in this.runningProgs){
				Size realS = this.GetFinalScale(t.Snapshot, placements[itt]);
				t.Location = new Rectangle((placements[itt].Width - (realS.Width))/2 +placements[itt].X, (placements[itt].Height - (realS.Height))/2 +placements[itt].Y, realS.Width, realS.Height);
				
				t.StartLocation = new Rectangle(t.CurrentLocation.X, t.CurrentLocation.Y, t.CurrentLocation.Width, t.CurrentLocation.Height);
				this.SetDistances(t);
				itt++;
			}
			this.Invalidate();
		}
		/// <summary>
		/// The 0 key shows a message; any other key starts the hold timer that closes the selected
		/// program.
		/// </summary>
		private void DynamoForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			Keys k = e.KeyCode;
			switch (k){
				case Keys.D0:
					MessageBox.Show("Options will activate here");
					break;
				default:
					this.keyDownTimer.Enabled = true;
					break;
			}
		}
		/// <summary>
		/// Clearing active keeps OnPaint from redrawing the grid during the zoom. The entry grows
		/// from its current spot to full screen in a tight loop drawn straight to the form; since
		/// MovePoint clamps at the target, the width reaches it and the loop ends. The window is
		/// then brought forward and the form hidden.
		/// </summary>
		private void SwitchToProg(RunningProgram prog)//this is the neatest thing yet!!!
		{
			this.active = false;
			prog.Location = new Rectangle(0,0,this.Width, this.Height);//make it theme dependant
			prog.StartLocation = new Rectangle(prog.CurrentLocation.X, prog.CurrentLocation.Y,
				prog.CurrentLocation.Width, prog.CurrentLocation.Height);
			this.SetDistances(prog);
			Graphics g = this.CreateGraphics();
			
			while (prog.Location.Width != prog.CurrentLocation.Width){
				this.Move(prog);
				this.DrawSingleSnap(g, prog.Snapshot, prog.CurrentLocation, false);//pixel dithering from here on in, considering
			}
			g.Dispose();
			Win32Window.SetForegroundWindow(prog.Hwnd);
			this.Visible = false;
			this.WaitOnProgRedraw(prog.Hwnd);
		}
		/// <summary>
		/// Uses the same hit box as OnClick; the value is stored in inCloseState to spot changes.
		/// </summary>
		private byte MouseInClose(int mx, int my){
			
			foreach (RunningProgram p in this.runningProgs){
				if (Helpers.CanClose(p.Hwnd)){
					int x = p.Location.X+p.Location.Width+this.closeLocation.X;
					int y = p.Location.Y+this.closeLocation.Y;
					Rectangle closeLoc  = new Rectangle(x, y, this.closeLocation.Width, this.closeLocation.Height);
					if (closeLoc.Contains(mx,my)){
						return 1;
					}
				}
			}
			return 2;
		}
		/// <summary>
		/// Tracks the pointer and draws overlays for the thumbnail under it: the highlight, a title
		/// box and the close boxes, composed in buffer2 from the settled grid in buffer. Staying
		/// over the same thumbnail only redraws the close boxes when the pointer crosses a close
		/// box edge. Leaving all thumbnails restores the plain grid once and clears moveDrawProg.
		/// Any exception is shown in a message box.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
            try
            {//for some reason this works when mouse up doesnt while mouse moves?
                mouseUp.X = e.X;
                mouseUp.Y = e.Y;
                if (!this.moved)
                {
                    // The first move after a press clears moveDrawProg so the overlays are drawn
                    // again.
                    this.moved = true;
                    moveDrawProg = null;
                }
                if (e.X != mouseDown.X || e.Y != mouseDown.Y)
                {
                    foreach (RunningProgram p in this.runningProgs)
                    {
                        if (p.Location.Contains(e.X, e.Y))
                        {//still in snapshot
                            if (moveDrawProg == p && this.moveDrawProg.Title == p.Title)
                            {//in close state changed, just update graphics
                                if (this.inCloseState != MouseInClose(e.X, e.Y))
                                {
                                    this.inCloseState = MouseInClose(e.X, e.Y);
                                    Graphics gClose = Graphics.FromImage(this.buffer2);
                                    this.DrawCloseImages(gClose, e.X, e.Y);
                                    gClose.Dispose();
                                    Graphics gScreen = this.CreateGraphics();
                                    gScreen.DrawImage(this.buffer2, 0, 0);
                                    gScreen.Dispose();
                                }
                                return;//still the same window, just replace close boxes
                            }
                            this.moveDrawProg = p;
                            Graphics graphics = this.CreateGraphics();
                            Font font = new Font(TEXT_BOX_FONT.Name, TEXT_BOX_FONT.Size, TEXT_BOX_FONT.Style);
                            SizeF textsize = graphics.MeasureString(p.Title, font);
                            font.Dispose();
                            graphics.Dispose();
                            // The title box is the measured text plus TEXT_BUFFER on every side,
                            // centred on the thumbnail; an 80x20 title on a thumbnail centred at
                            // (120,160) gives a box at (70,140) sized 100x40.
                            int x = (int)(p.Location.X + p.Location.Width / 2 - textsize.Width / 2) - TEXT_BUFFER;
                            int y = (int)(p.Location.Y + p.Location.Height / 2 - textsize.Height / 2) - TEXT_BUFFER;
                            int w = (int)textsize.Width + TEXT_BUFFER * 2;
                            int h = (int)textsize.Height + TEXT_BUFFER * 2;
                            // The box is pushed back inside the form when it would cross any edge.
                            if (x < 0)
                            {
                                x = 0;
                            }
                            if (x + w > this.Width){
                                x = this.Width - w;
                            }
                            if (y < 0)
                            {
                                y = 0;
                            }
                            if (y + h > this.Height){
                                y = this.Height - h;
                            }
                            Graphics g = buffer2G;
                            g.DrawImage(this.buffer, 0, 0);

                            if (this.highlightSelected)
                            {
                                DrawingWrapper.DrawAlphaRectangle(this.buffer2,
                                    p.Location.X + HOR_BORDER,
                                    p.Location.Y + VER_BORDER,
                                    p.Location.Width,
                                    p.Location.Height,
                                    this.highlightColour,
                                    this.highlightAlpha / 100.0);
                            }

                            if (this.showTitles && p.Title.Length > 0)
                            {
                                this.buffer3G.DrawImage(this.buffer2, 0, 0);
                                if (this.textbox)
                                {
                                    //below writes a white, but can't get alpha to to work
                                    this.buffer3G.FillEllipse(this.textBoxBrush, x, y + TEXT_BUFFER / 2, TEXT_BUFFER, h - TEXT_BUFFER - 1);
                                    // Two ellipses make the rounded ends and a rectangle fills
                                    // between them, all drawn on a copy of buffer2 in buffer3,
                                    // which is then blended into the box area with factor (100 -
                                    // alpha)/100, so an alpha of 30 gives 0.7.
                                    this.buffer3G.FillEllipse(this.textBoxBrush, x + w - TEXT_BUFFER, y + TEXT_BUFFER / 2, TEXT_BUFFER, h - TEXT_BUFFER - 1);
                                    this.buffer3G.FillRectangle(this.textBoxBrush, x + TEXT_BUFFER / 2, y + TEXT_BUFFER / 2, w - TEXT_BUFFER, h - TEXT_BUFFER);
                                    DrawingWrapper.DrawAlphaBitmap(this.buffer2, x, y, w + 3, h + 3, this.buffer3, (100 - this.textBoxAlpha) / 100.0);
                                }
                                if (this.textboxImageBool)
                                {
                                    Image textboxImage = this.textboxImageFile;
                                    this.buffer3G.DrawImage(this.buffer2, 0, 0);
                                    g.DrawImage(textboxImage, new Rectangle(x, y, w, h), 0, 0, textboxImage.Width, textboxImage.Height, GraphicsUnit.Pixel, this.imageAtts);
                                    DrawingWrapper.DrawAlphaBitmap(this.buffer2, x, y, w + 3, h + 3, this.buffer3, this.textBoxAlpha / 100.0);
                                }
                                // The title is drawn after any blending so the text itself is not
                                // faded.
                                g.DrawString(p.Title, TEXT_BOX_FONT, this.textboxFontBrush, x + TEXT_BUFFER, y + TEXT_BUFFER);
                            }
                            DrawCloseImages(g, e.X, e.Y);

                            Graphics g2 = this.CreateGraphics();

                            g2.DrawImage(this.buffer2, 0, 0);
                            g2.Dispose();

                            return;
                        }
                    }
                }
                // Only redraws when overlays were showing, so moves over empty space cost nothing
                // after the first.
                if (moveDrawProg != null)
                {
                    buffer2G.DrawImage(this.buffer, 0, 0);
				    this.DrawCloseImages(buffer2G, e.X, e.Y);
				    DrawingWrapper.DrawAlphaBitmap(this.buffer2, 0, 0, buffer2.Width, buffer2.Height, buffer, CLOSE_BOX_ALPHA);//close box alpha
				
				    Graphics g2 = this.CreateGraphics();
				    g2.DrawImage(this.buffer2, 0, 0);
				    g2.Dispose();
                }
                this.moveDrawProg = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
		}
		/// <summary>
		/// Releasing a key stops the hold timer before it can close anything. Return switches to
		/// the selection; the first other key only selects entry 0. Left and Right step by one,
		/// with Right wrapping to 0; Up and Down step by a row; digits pick an entry directly. The
		/// selection is then shown by a synthetic mouse move over its thumbnail.
		/// </summary>
		private void DynamoForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.keyDownTimer.Enabled = false;
			if (this.runningProgs.Count <= 0){
				return;
			}
			if (e.KeyCode == Keys.F21){//hotkey for re-entering options
				return;
			}
			if (e.KeyCode == Keys.Return)
			{
				if (this.keySelProg >= 0){
					this.SwitchToProg(this.runningProgs[this.keySelProg]);
				}
				return;
			}
			if (keySelProg < 0){
				keySelProg = 0;
			} else {
				int columns = SnapshotPlacer.getColumns(this.runningProgs.Count, this.Width, this.Height);
				int rows = SnapshotPlacer.getRows(this.runningProgs.Count, this.Width, this.Height);
				switch (e.KeyCode){
					case Keys.Left:
						this.keySelProg--;
						break;
					case Keys.Right:
						this.keySelProg++;
						if (this.keySelProg == this.runningProgs.Count){
							this.keySelProg = 0;
						}
						break;
					case Keys.Up:
						this.keySelProg-=columns;
						break;
					case Keys.Down:
						this.keySelProg+=columns;
						break;
					case Keys.D1:
						this.selectProgramNumber(1);
						break;
					case Keys.D2:
						this.selectProgramNumber(2);
						break;
					case Keys.D3:
						this.selectProgramNumber(3);
						break;
					case Keys.D4:
						this.selectProgramNumber(4);
						break;
					case Keys.D5:
						this.selectProgramNumber(5);
						break;
					case Keys.D6:
						this.selectProgramNumber(6);
						break;
					case Keys.D7:
						this.selectProgramNumber(7);
						break;
					case Keys.D8:
						this.selectProgramNumber(8);
						break;
					case Keys.D9:
						this.selectProgramNumber(9);
						break;
				}
				// Entries beyond full rows make the grid's last, partial row; wrapping skips them
				// so the column is kept. If 7 entries give 3 columns and 2 rows, extraRow is 1: Up
				// from 1 gives -2 and wraps to 7 - 2 - 1 = 4, and Down from 5 gives 8 and wraps to
				// 8 - 7 + 1 = 2.
				int extraRow = this.runningProgs.Count-(columns*rows);
				if (this.keySelProg < 0){
					this.keySelProg = this.runningProgs.Count+this.keySelProg-extraRow;
				}
				if (this.keySelProg >= this.runningProgs.Count){
					this.keySelProg = this.keySelProg - this.runningProgs.Count+ extraRow;
                }
                if (this.keySelProg >= this.runningProgs.Count)
                {//this can happen when you get to the extra row area, back up a bit
                    this.keySelProg = 0;
                }
				if (this.keySelProg < 0){
					this.keySelProg = this.runningProgs.Count-1;
				}
			}
			try{
			RunningProgram rp = this.runningProgs[this.keySelProg];
			// A synthetic move at the thumbnail's centre reuses OnMouseMove to draw the highlight
			// and title; errors are ignored.
			this.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, rp.Location.X+rp.Location.Width/2, rp.Location.Y+rp.Location.Height/2, 0));
			}catch{}
		}
		/// <summary>
		/// Digits are 1-based; a number beyond the list selects the last entry, so 5 with three
		/// entries selects index 2.
		/// </summary>
		private void selectProgramNumber(int number){
			if (number > this.runningProgs.Count){
				this.keySelProg = this.runningProgs.Count-1;
				return;
			}
			this.keySelProg = number-1;
		}

		/// <summary>
		/// Shows the selected window's handle, title, style and style flags, extended style flags,
		/// parent, name and system flag; each Substring trims the ", " left after the last flag.
		/// </summary>
		private void selectedDetailMenuItem_Click(object sender, System.EventArgs e)
		{
			if (this.keySelProg < 0 || this.keySelProg >= this.runningProgs.Count){
				return;
			}
			RunningProgram rp = this.runningProgs[this.keySelProg];
			string message = "";
			message += rp.Hwnd+"\n"+rp.Title;
			GWL style = Helpers.GetStyle(rp.Hwnd);
			message += "\nStyle: "+style;
			WS[] styles = Helpers.GetStyles(rp.Hwnd);
			message += "\nStyles: ";
			foreach (WS styl in styles){
				message += styl+", ";
			}
			message = message.Substring(0, message.Length-2);
			message += "\n";
			WS_EX[] exstyles = Helpers.GetExtendedStyles(rp.Hwnd);
			message += "ExStyles: ";
			foreach (WS_EX styl in exstyles){
				message += styl+", ";
			}
			message = message.Substring(0, message.Length-2);
			message += "\n";
			IntPtr parentHandle = Helpers.GetParentWindow(rp.Hwnd);
			message += "Parent: "+parentHandle;
			message += "\nName: "+Helpers.GetWindowName(rp.Hwnd);
			message += "\nSystem: "+Helpers.SystemProgram(rp);
			MessageBox.Show(message);
		}

		/// <summary>
		/// Releases the designer container before the base form cleans up.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the Exit and Tools menus; of the three Tools items only "Sel det" has a Click
		/// handler here. The form is maximized at the origin and its load, activation, key and
		/// resize events are wired to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.toolsMenuItem = new System.Windows.Forms.MenuItem();
			this.selectedDetailMenuItem = new System.Windows.Forms.MenuItem();
			this.allHereMenuItem = new System.Windows.Forms.MenuItem();
			this.allMenuItem = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.exitMenuItem);
			this.mainMenu1.MenuItems.Add(this.toolsMenuItem);
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Text = "Exit";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// toolsMenuItem
			// 
			this.toolsMenuItem.MenuItems.Add(this.selectedDetailMenuItem);
			this.toolsMenuItem.MenuItems.Add(this.allHereMenuItem);
			this.toolsMenuItem.MenuItems.Add(this.allMenuItem);
			this.toolsMenuItem.Text = "Tools";
			// 
			// selectedDetailMenuItem
			// 
			this.selectedDetailMenuItem.Text = "Sel det";
			this.selectedDetailMenuItem.Click += new System.EventHandler(this.selectedDetailMenuItem_Click);
			// 
			// allHereMenuItem
			// 
			this.allHereMenuItem.Text = "All here";
			// 
			// allMenuItem
			// 
			this.allMenuItem.Text = "All";
			// 
			// DynamoForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Location = new System.Drawing.Point(0, 0);
			this.Menu = this.mainMenu1;
			this.Name = "DynamoForm";
			this.Text = "Dynamo";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.DynamoForm_Load);
			this.Activated += new System.EventHandler(this.DynamoForm_Activated);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.DynamoForm_KeyPress);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DynamoForm_KeyUp);
			this.Resize += new System.EventHandler(this.DynamoForm_Resize);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DynamoForm_KeyDown);
			this.ResumeLayout(false);
		}
	 }
}
