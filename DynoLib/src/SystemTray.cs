/*
 * Declares structs that follow the Win32 NOTIFYICONDATA and WNDCLASS field layouts, used to pass
 * tray icon and window class data to native calls.
 */
using System;

namespace DynoLib
{
    public struct NOTIFYICONDATA
    {
        public int cbSize;
        public IntPtr hWnd;
        public UInt32 uID;
        public UInt32 uFlags;
        public UInt32 uCallbackMessage;
        public IntPtr hIcon;
    }

    public struct WNDCLASS
    {
        public uint style;
        public IntPtr lpfnWndProc;
        public int cbClsExtra;
        public int cbWndExtra;
        public IntPtr hInstance;
        public IntPtr hIcon;
        public IntPtr hCursor;
        public IntPtr hbrBackground;
        public IntPtr lpszMenuName;
        public IntPtr lpszClassName;
    }
}
