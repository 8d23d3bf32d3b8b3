/*
 * Fills a list of running processes from a ToolHelp snapshot, then walks every top-level window to
 * give each process its main window handle and title. The constructor calls Refresh, so Items is
 * filled as soon as the object exists. Each Refresh clears the list and rebuilds it. FindProcess
 * then looks up entries by process id.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections;

namespace Dynamo3
{
	//--internal class
	internal class ProcessList
	{
		private ArrayList processList;

		public ProcessList()
		{
			processList = new ArrayList();
			this.Refresh();
		}

		public ArrayList Items { get { return processList; } }

		//finds process, but returns a 'Process' object
		//the idea is to use the Process.ProcessHandle to activate/give focus
		//and Process.ProcessId to do the Close()
		public Process FindProcess(IntPtr pId)
		{
			// Linear scan: the first entry with a matching id is returned, and null comes back
			// when none match.
			foreach ( Process process in processList ) {
				if (process.ProcessId == pId)
					return process;
			}
			return null;
		}

		//refreshes/populates the list of processes
		public void Refresh()
		{
			processList.Clear();
			IntPtr handleToSnapshot = PlatformInvoke.ToolHelp.CreateToolhelp32Snapshot(0x40000002,0);

			if ( handleToSnapshot != PlatformInvoke.ToolHelp.INVALID_HANDLE_VALUE )
			{
				try
				{	
					PlatformInvoke.ToolHelp.PROCESSENTRY32 procEntry;
					PlatformInvoke.ToolHelp.PROCESSENTRY32 procEntryStruct = new PlatformInvoke.ToolHelp.PROCESSENTRY32();
					// One byte buffer is reused: Process32First and Process32Next write each entry
					// into it, and it is parsed into a new struct per pass.
					byte[] procEntryBArray = procEntryStruct.ToByteArray();

					// Enumeration goes on only while the call returns exactly 1; any other value
					// ends the loop.
					for(int retVal = PlatformInvoke.ToolHelp.Process32First(handleToSnapshot,procEntryBArray); retVal == 1;retVal=PlatformInvoke.ToolHelp.Process32Next(handleToSnapshot,procEntryBArray))
					{
						procEntry = new PlatformInvoke.ToolHelp.PROCESSENTRY32(procEntryBArray);
						Process proc = new Process(new IntPtr((int)procEntry.PID), procEntry.Name);
						processList.Add(proc);
					}
				}
				catch ( Exception e )
				{
					throw new Exception("Exception: "+e.Message);
				}
				
				PlatformInvoke.ToolHelp.CloseToolhelp32Snapshot(handleToSnapshot);
				// Windows are matched only against processes already in the list, so this must run
				// after the list is filled.
				GetWindowTitles(processList);
				return;
			}
			else {
				int error = PlatformInvoke.CoreDll.GetLastError();
				throw new Exception("Unable to create snapshot");
			}
		}

		//used internally be Refresh to find the various open windows (incl their main window)
		private static void GetWindowTitles(ArrayList procList)
		{
			PlatformInvoke.CoreDll.CallBack myCallBack = new PlatformInvoke.CoreDll.CallBack(EnumWindowsProc);
			// The GCHandle lets the managed list pass through the native callback as an IntPtr;
			// the finally block frees it even if EnumWindows throws.
			GCHandle gch = GCHandle.Alloc(procList);
			try
			{
			    PlatformInvoke.CoreDll.EnumWindows(myCallBack,(IntPtr)gch);
			}
			finally
			{
				gch.Free();
			}
		}

		//callback method used by GetWindowTitles
		public static int EnumWindowsProc (IntPtr hWnd, IntPtr param)
		{ 
			IntPtr id;
			GCHandle gch = (GCHandle)param;
			ArrayList list = (ArrayList)gch.Target;
			// A child window is replaced by its ancestor, so it resolves to its top-level window
			// before its owning process is looked up.
			hWnd = Helpers.GetAncestorWindow(hWnd);

			if(PlatformInvoke.CoreDll.GetWindowThreadProcessId(hWnd,out id) != (int)0) 
			{
				foreach ( Process process in list ) {
					if (process.ProcessId == id) {
						// Only the first qualifying window per process is kept, since later ones
						// find a non-zero handle; setting the property also reads the window's
						// name.
						if (process.MainWindowHandle == IntPtr.Zero && !Helpers.IsSystemWindow(process,hWnd)) {
							process.MainWindowHandle = hWnd;
						}
						break;
					}
				}
			}
			// Returning 1 lets EnumWindows continue through all remaining windows.
			return 1;
		}
	}
}
