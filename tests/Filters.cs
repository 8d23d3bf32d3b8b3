/*
 * Feeds each filter bare messages built by Of, with zero handle and parameters, so only the
 * message number decides; a true result stops later filters in Application2's loop from seeing it.
 */
using System;
using DynoLib;
using Microsoft.WindowsCE.Forms;
using Xunit;

namespace Dynamo3.Tests
{
	public class FilterTests
	{
		static Message Of(int msg)
		{
			return Message.Create(IntPtr.Zero, msg, IntPtr.Zero, IntPtr.Zero);
		}

		[Fact]
		public void KeyCatcherFilterRaisesAndConsumesHotKeysOnly()
		{
			KeyCatcherFilter filter = new KeyCatcherFilter();
			int pressed = 0;
			filter.HotKeyPressed += delegate { pressed++; };

			// 0x0312 is WM_HOTKEY and 0x0010 is WM_CLOSE; only the first may raise the event.
			Message hotKey = Of(0x0312), close = Of(0x0010);
			Assert.True(filter.PreFilterMessage(ref hotKey));
			Assert.False(filter.PreFilterMessage(ref close));
			Assert.Equal(1, pressed);
		}

		[Fact]
		public void IgnoreCloseMessageFilterConsumesCloseQuitAnd3FFOnly()
		{
			IgnoreCloseMessageFilter filter = new IgnoreCloseMessageFilter();
			foreach (int msg in new[] { 0x0010, 0x0012, 0x03FF }) {
				Message m = Of(msg);
				Assert.True(filter.PreFilterMessage(ref m));
			}
			Message other = Of(0x0011);
			Assert.False(filter.PreFilterMessage(ref other));
		}
	}
}
