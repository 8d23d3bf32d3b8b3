/*
 * Binds keys as system hot keys to a window through coredll.dll, polls whether keys are held down,
 * and raises an event when a hot key message arrives. KeyCatcherFilter is meant to be installed as
 * an IMessageFilter. It catches WM_HOTKEY, calls its HotKeyPressed subscribers, and consumes the
 * message. KeyCatcher's static methods register and release keys for a window handle. Each key
 * code is also used as its hot key id, so releasing a key by its code matches how it was
 * registered.
 */
using System;
using System.Runtime.InteropServices;
using OpenNETCF;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.Windows.Forms;

namespace DynoLib
{
    public class KeyCatcherFilter : IMessageFilter
    {
        private const int WM_HOTKEY = 0x0312;

        private HotKeyPressedHandler m_HotKeyPressedHandlers;

        /// <summary>
        /// Both accessors lock on the filter instance, so subscriptions changed from different
        /// threads are serialized.
        /// </summary>
        public event HotKeyPressedHandler HotKeyPressed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_HotKeyPressedHandlers += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_HotKeyPressedHandlers -= value;

            }
        }

        /// <summary>
        /// Consumes every WM_HOTKEY by returning true, even with no subscribers, and lets all other
        /// messages through. Subscribers learn only that some hot key fired, not which one.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_HOTKEY)
            {
                // The delegate is null once every handler has been removed, so it is invoked only
                // when set.
                if (m_HotKeyPressedHandlers != null)
                    m_HotKeyPressedHandlers();

                return true;
            }

            return false;
        }
    }

    public delegate void HotKeyPressedHandler();

    public enum VKey
    {
        HardwareKey1 = 0xc1,
        HardwareKey2 = 0xc2,
        HardwareKey3 = 0xc3,
        HardwareKey4 = 0xc4,
        HardwareKey5 = 0xc5,
        hardwarekey6 = 0xc6,
        SoftKeyLeft = 0x70,
        SoftKeyRight = 0x71,
        PhoneOpen = 0x72,
        PhoneClose = 0x73
    }

    public enum KeyModifier
    {
        None = 0x0,
        Alt = 0x1,
        Control = 0x2,
        Shift = 0x4,
        Windows = 0x8
    }

    public class KeyCatcher
    {
        private const uint WIN_MOD = 8u;

        [DllImport("coredll.dll")]
        private static extern uint RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("coredll.dll", EntryPoint = "GetAsyncKeyState")]
        protected static extern short GetAsyncKeyState(int vKey);

        [DllImport("coredll.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("coredll.dll")]
        private static extern bool UnregisterFunc1(KeyModifier modifiers, int keyID);

        /// <summary>
        /// Releases any registration of this key not tied to a window, then registers it to hWnd
        /// with the WIN_MOD modifier, the same value as KeyModifier.Windows. The key code doubles as
        /// the hot key id.
        /// </summary>
        public static void HookKey(IntPtr hWnd, int key)
        {
            KeyCatcher.UnregisterHotKey(IntPtr.Zero, key);
            KeyCatcher.RegisterHotKey(hWnd, key, WIN_MOD, (uint)key);
        }

        /// <summary>
        /// Calls UnregisterFunc1 for every pair of the 5 KeyModifier values and the 10 VKey values,
        /// 50 calls in all.
        /// </summary>
        public static void UnregisterAll()
        {
            foreach (KeyModifier modifer in OpenNETCF.Enum2.GetValues(typeof(KeyModifier)))
            {
                foreach (VKey key in OpenNETCF.Enum2.GetValues(typeof(VKey)))
                {
                    UnregisterFunc1(modifer, (int)key);
                }
            }
        }

        /// <summary>
        /// GetAsyncKeyState sets the high bit of the returned short while the key is held, which
        /// makes the value negative.
        /// </summary>
        public static Boolean IsKeyDown(int key)
        {
            return KeyCatcher.GetAsyncKeyState(key) < 0;
        }

        /// <summary>
        /// Hooks codes 0 through 254 one at a time through HookKey.
        /// </summary>
        public static void HookAllKeys(IntPtr hWnd)
        {
            for (int i = 0; i < 255; i++)
                HookKey(hWnd, i);
        }

        /// <summary>
        /// Does the same work as HookAllKeys, with HookKey's two calls written inline.
        /// </summary>
        public static void HookAllKeys2(IntPtr hWnd)
        {
            for (int i = 0; i < 255; i++)
            {
                UnregisterHotKey(IntPtr.Zero, i);
                RegisterHotKey(hWnd, i, WIN_MOD, (uint)i);
            }
        }

        /// <summary>
        /// Releases codes 0 through 254 from hWnd, matching the ids that HookKey registered.
        /// </summary>
        public static void UnhookAllKeys(IntPtr hWnd)
        {
            for (int i = 0; i < 255; i++)
                UnhookKey(hWnd, i);
        }

        /// <summary>
        /// Returns the lowest held key code from 0 to 254, or -1 if none is held. For example, with
        /// codes 65 and 70 both held, it returns 65.
        /// </summary>
        public static Int32 GetDownKey()
        {
            for (int i = 0; i < 255; i++)
            {
                if (i == 91) // ignore left windows key
                    continue;

                if (IsKeyDown(i))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The key code is passed as the id because HookKey registered it under that id.
        /// </summary>
        public static void UnhookKey(IntPtr hWnd, int key)
        {
            KeyCatcher.UnregisterHotKey(hWnd, key);
        }
    }
}
