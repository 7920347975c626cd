using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace ScrollZoomWindow
{
    /// <summary>
    /// Reads the screen DPI once, at type initialisation, through the desktop device context
    /// (through System.Drawing under Mono). DPI changes after that are not seen.
    /// </summary>
    public class DPI
    {
        public static float ScalingFactor { get; private set; }
        public static int DpiX { get; private set; }
        public static int DpiY { get; private set; }

        static DPI()
        {
            using (var screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                // Mono has no gdi32: there the figures come from System.Drawing. The device
                // context is released again, or the Graphics finalizer fails on it.
                bool mono = Type.GetType("Mono.Runtime") != null;
                IntPtr desktop = mono ? IntPtr.Zero : screen.GetHdc();
                var dpiX = mono ? (int)screen.DpiX : NativeMethods.GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSX);
                var dpiY = mono ? (int)screen.DpiY : NativeMethods.GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);
                if (!mono)
                    screen.ReleaseHdc(desktop);
                DpiX = dpiX;
                DpiY = dpiY;
                // 96 DPI counts as a factor of 1, so 144 DPI gives 1.5. Only the horizontal DPI is
                // used.
                ScalingFactor = (float)dpiX / 96f;
            }
        }

        enum DeviceCap
        {
            LOGPIXELSX = 88,
            LOGPIXELSY = 90
        }

        // define DllImports
        private static class NativeMethods
        {
            [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
            public static extern int GetDeviceCaps(
                IntPtr hDC,
                int nIndex);
        }
    }
}
