using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Dynamo3
{
    /// <summary>
    /// Holds one snapshot per capturable main window and three screen-sized off-screen buffers;
    /// only the first buffer is drawn through, every animation frame being composed there before
    /// one blit to the target.
    /// </summary>
    internal class SnapshotList {
        // Window snapshot list.

        private ProcessList processList;
        // The window process list we maintain thumbnails of.

        private ArrayList snapshotList = new ArrayList();
        // This list contain window snapshots.

        private Bitmap buffer, buffer2, buffer3;
        // Buffers used to draw off screen to prevent flicker.

        private Graphics bufferG, buffer2G, buffer3G;
        // Graphics objects used to draw off screen to prevent flicker.

		
        public SnapshotList(ProcessList procList) {
            // The constructor takes a process list from which to retrieve
            // snapshot images.
			
            processList = procList;
            Init();
        }		


        /// <summary>
        /// The live list, not a copy; its order is the draw order, so the last item is painted on
        /// top.
        /// </summary>
        public ArrayList Items {
            // This is the list which contain the window snapshots.
			
            get { return snapshotList; }
        }

		
        /// <summary>
        /// Rebuilds the buffers and the list from scratch, so snapshots of windows that are no
        /// longer capturable are dropped. Processes with no main window are skipped before the
        /// capture test.
        /// </summary>
        public void Init() {
            // We initialize the snapshot list by inserting snapshots of all
            // window in the process list as long as they are displayable.
			
            InitGraphics();
			
            // Cleared first so that calling Init again does not leave duplicates of windows
            // already listed; their bitmaps are released.
            foreach (Snapshot s in snapshotList) s.Bitmap.Dispose();
            snapshotList.Clear();
            foreach (Process p in processList.Items) {
                if (p.MainWindowHandle != IntPtr.Zero &&
                    Helpers.IsWindowCapturable(p.MainWindowHandle)) {
                    snapshotList.Add(new Snapshot(p));
                }
            }
        }


        /// <summary>
        /// The buffers match the working area size at call time; if the screen rotates or resizes,
        /// Init must run again or frames are clipped.
        /// </summary>
        private void InitGraphics() {
            // Initializes the graphics.
			
            Size scrSize = Screen.PrimaryScreen.WorkingArea.Size;

            // Release the buffers of an earlier call
            if (buffer != null) {
                bufferG.Dispose();
                buffer2G.Dispose();
                buffer3G.Dispose();
                buffer.Dispose();
                buffer2.Dispose();
                buffer3.Dispose();
            }

            // Create in-memory bitmaps (used to draw off screen)
            buffer  = new Bitmap(scrSize.Width, scrSize.Height);
            buffer2 = new Bitmap(scrSize.Width, scrSize.Height);
            buffer3 = new Bitmap(scrSize.Width, scrSize.Height);

            // Create graphics objects from the in-memory bitmaps			
            bufferG = Graphics.FromImage(buffer);
            buffer2G = Graphics.FromImage(buffer2);
            buffer3G = Graphics.FromImage(buffer3);
        }

		
        /// <summary>
        /// Returns null both when the window is not capturable and when its process already has a
        /// snapshot, so a null result does not mean failure.
        /// </summary>
        public Snapshot AddWindow(IntPtr window) {
            // This method can insert a window into the snapshot list. It
            // returns the snapshot if the window gets inserted, and null
            // otherwise (i.e. it is not displayable).
			
            Snapshot newSnapshot = null;

            // Insert the window into the window process list and snapshot
            // list if it is displayable.
            if (Helpers.IsWindowCapturable(window)) {
                // Find the process of the window
                IntPtr pid;
                PlatformInvoke.CoreDll.GetWindowThreadProcessId(
                    window, out pid);
                Process p = processList.FindProcess(pid);

                // Only refreshes when the window's process is unknown, has no main window yet, or
                // has no snapshot; an already listed process returns null without touching the
                // list.
                if (p == null ||
                    p.MainWindowHandle == IntPtr.Zero ||
                    FindSnapshot(p.MainWindowHandle) == null) {
                    // Process did not exist or had no snapshot => refresh
                    // process list and snapshot list.
                    processList.Refresh();
                    // Looked up again because the refresh may replace the process objects that the
                    // earlier lookup returned.
                    p = processList.FindProcess(pid);

                    if (p != null &&
                        p.MainWindowHandle != IntPtr.Zero) {
                        newSnapshot = new Snapshot(p);
                        snapshotList.Add(newSnapshot);
                    }
                }
            }
						
            return newSnapshot;
        }

		
        /// <summary>
        /// Matches on the top-level ancestor, so any child control handle finds the snapshot of its
        /// main window.
        /// </summary>
        public Snapshot FindSnapshot(System.IntPtr window) {
            // Finds the snapshot of the window.
			
            window = Helpers.GetAncestorWindow(window);
			
            foreach (Snapshot s in snapshotList) {
                if (s.Process.MainWindowHandle == window) {
                    return s;
                }
            }
			
            return null;
        }

		
        /// <summary>
        /// Walks backwards so that removing an item does not shift the ones still to be visited. A
        /// process that cannot be opened is treated as gone.
        /// </summary>
        public void Clean() {
            // This method removes snapshots from the snapshot list for which
            // the process have quit.

            for (int i = snapshotList.Count - 1; i >= 0; i--) {
                Snapshot s = (Snapshot)snapshotList[i];
                IntPtr hProcess = PlatformInvoke.CoreDll.OpenProcess(PlatformInvoke.CoreDll.ProcessAccessFlags.QueryInformation, 0, s.Process.ProcessId);
                if (hProcess != IntPtr.Zero) {
                    uint exit_code = 0;
                    // The process id is passed here, not the handle just opened; a failed call
                    // closes the handle and throws, leaving the rest of the list unchecked.
                    bool exitCodeResult = PlatformInvoke.CoreDll.GetExitCodeProcess(s.Process.ProcessId, out exit_code);
                    if (exitCodeResult) {
                        // Process has finished
                        if (exit_code != PlatformInvoke.CoreDll.STILL_ACTIVE) {
                            // Remove snapshot
                            snapshotList.Remove(s);
                        }
                    }
                    else {
          	          int lastPInvokeError = PlatformInvoke.CoreDll.GetLastError();
                        PlatformInvoke.CoreDll.CloseHandle(hProcess);
                        throw new Exception("Can not get exit code. Error code: " + lastPInvokeError);
                    }
     
                    PlatformInvoke.CoreDll.CloseHandle(hProcess);
     
                } else {
                    snapshotList.Remove(s);
                }
            }
        }

        /// <summary>
        /// Returns the first match in list order, which is the bottom-most snapshot when they
        /// overlap.
        /// </summary>
        public Snapshot At(Point pt) {
            // This method returns the snapshot which contain the point. If no
            // snapshot is found then null is returned.
			
            foreach (Snapshot s in snapshotList) {
                if (s.Contains(pt)) {
                    return s;
                }
            }
			
			return null;
        }

		
        /// <summary>
        /// Remove then Add places it last so it is drawn on top of the others during the animation.
        /// </summary>
        private void MoveSnapshotToEnd(Snapshot s) {
            // This methods moves a snapshot to the end of the snapshot list,
            // which causes the snapshot to be drawn last when iterating
            // through the list.
            
            snapshotList.Remove(s);
            snapshotList.Add(s);
        }

		
        /// <summary>
        /// The focused snapshot shrinks from full screen into its cell while all others grow out of
        /// the screen centre. Moving it to the end changes its grid cell to the last one.
        /// </summary>
        private void CalculateTile(Snapshot activeSnapshot) {
            // Calculate the tile positions of all snapshots placing one in
            // focus.
			
            if (activeSnapshot != null) MoveSnapshotToEnd(activeSnapshot);
            // An empty list has no tiles; it would give rows 0 and a divide by zero below.
            if (snapshotList.Count == 0) return;
			
            // With 5 snapshots: rows = ceil(sqrt 5) = 3, columns = ceil(3 - (9 - 5) / 3) =
            // ceil(1.67) = 2.
            int      rows = (int)Math.Ceiling(Math.Sqrt(snapshotList.Count));
            int      columns = (int)Math.Ceiling(rows -
                                                 (Math.Pow(rows, 2) - snapshotList.Count) / rows);
            int      offsetX, row, column;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Size      scrSize = area.Size;
            
            // Centres the square-ish cells horizontally: each tile is width/rows wide in a column
            // width/columns, so half the slack is added. With 320 wide, 2 columns, 3 rows: (160 -
            // 106) / 2 = 27.
            offsetX = (scrSize.Width / columns - Screen.PrimaryScreen.WorkingArea.Size.Width / rows) / 2;

            int counter = 0;
            foreach (Snapshot s in snapshotList) {
                row = counter / columns;
                column = counter - (columns * row);
                if (s == activeSnapshot) {
                    s.CalculateTransition(new Rectangle(
                                              0,
                                              0,
                                              Screen.PrimaryScreen.WorkingArea.Size.Width,
                                              Screen.PrimaryScreen.WorkingArea.Size.Height),
                                          new Rectangle(
                                              column * Screen.PrimaryScreen.WorkingArea.Size.Width / columns + offsetX,
                                              row * Screen.PrimaryScreen.WorkingArea.Size.Height / rows,
                                              Screen.PrimaryScreen.WorkingArea.Size.Width / rows,
                                              Screen.PrimaryScreen.WorkingArea.Size.Height / rows));
                } else {
                    s.CalculateTransition(new Rectangle(
                                              Screen.PrimaryScreen.WorkingArea.Size.Width / 2,
                                              Screen.PrimaryScreen.WorkingArea.Size.Height / 2,
                                              0,
                                              0),
                                          new Rectangle(
                                              column * Screen.PrimaryScreen.WorkingArea.Size.Width / columns + offsetX,
                                              row * Screen.PrimaryScreen.WorkingArea.Size.Height / rows,
                                              Screen.PrimaryScreen.WorkingArea.Size.Width / rows,
                                              Screen.PrimaryScreen.WorkingArea.Size.Height / rows));
                }
                counter++;
            }
        }


        private void CalculateFocused(Snapshot focusedSnapshot) {
            // Calculate move of all snapshots into focus the focused window.
			
            if (focusedSnapshot != null) MoveSnapshotToEnd(focusedSnapshot);
			
            foreach (Snapshot s in snapshotList) {
                if (s == focusedSnapshot) {
                    s.CalculateTransition(new Rectangle(
                                              0,
                                              0,
                                              Screen.PrimaryScreen.WorkingArea.Size.Width,
                                              Screen.PrimaryScreen.WorkingArea.Size.Height));
                } else {
                    s.CalculateTransition(new Rectangle(
                                              Screen.PrimaryScreen.WorkingArea.Size.Width / 2,
                                              Screen.PrimaryScreen.WorkingArea.Size.Height / 2,
                                              0,
                                              0));
                }
            }
        }


        public void DrawToTile(Snapshot focusedSnapshot, Graphics g) {
            // Move the snapshot to fit in a tiled grid.
			
            CalculateTile(focusedSnapshot);
            Draw(g);
        }


        public void DrawToFocused(Snapshot focusedSnapshot, Graphics g) {
            // Move the snapshot to focus on the focused snapshot.
			
            CalculateFocused(focusedSnapshot);
            Draw(g);
        }

		
        private void Draw(Graphics g) {
            // Draws animationSpeed + 1 frames, steps 0 through animationSpeed inclusive, so the
            // last frame is the end position.
            for (int i = 0; i <= Settings.animationSpeed; i++) {
                // Cleared every frame because snapshots move and would otherwise leave trails.
                bufferG.Clear(Settings.backgroundColour);
                DrawOneMove(bufferG, i);
                g.DrawImage(buffer, 0, 0);
            }
        }


        private void DrawOneMove(Graphics g, int counter) {
            // Draw the snapshots.

            foreach (Snapshot s in snapshotList) {
                // Always draws into the shared buffer and ignores the passed graphics, which works
                // only because the sole caller passes that buffer.
                s.Draw(bufferG, counter);
            }
        }
    }
}
