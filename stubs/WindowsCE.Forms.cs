// Stand-in for the Message of the Microsoft.WindowsCE.Forms assembly, which the message filters
// of stubs/OpenNETCF.cs take.
using System;

namespace Microsoft.WindowsCE.Forms
{
	public struct Message
	{
		public IntPtr HWnd;
		public int Msg;
		public IntPtr WParam;
		public IntPtr LParam;

		public static Message Create(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			Message m = new Message();
			m.HWnd = hWnd;
			m.Msg = msg;
			m.WParam = wParam;
			m.LParam = lParam;
			return m;
		}
	}
}
