/*
 * Swallows WM.CLOSE, WM.QUIT and message 0x3FF by returning true, so they never reach the window;
 * every other message passes through.
 */
using OpenNETCF.Windows.Forms;
using OpenNETCF.Win32;
using Microsoft.WindowsCE.Forms;

namespace DynoLib
{
    public class IgnoreCloseMessageFilter : IMessageFilter
    {
	
	    public bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
	    {
		    if ( m.Msg == (int)WM.CLOSE ||
                 m.Msg == 0x3FF ||
                 m.Msg == (int)WM.QUIT)
		    {
			    return true;
		    }
		    else
			    return false;
	    }
    }

}
