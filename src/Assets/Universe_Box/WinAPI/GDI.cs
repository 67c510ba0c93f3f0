/*
 * Reads the on-screen colour under the mouse cursor through Win32: GetCursorPos gives the screen
 * position, GetPixel samples the screen device context from GetDC(0), and ReleaseDC hands that
 * context back.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace WinAPI
{
    /// <summary>
    /// Laid out as two 32-bit integers, matching Win32 POINT, so GetCursorPos can fill it.
    /// </summary>
    public struct POINT
    {
        public int X;
        public int Y;
        
        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
        public override string ToString()
        {
            return "X:" + X + ", Y:" + Y;
        }
    };

    internal static class GDI {
        [DllImport("User32.dll")]
        internal static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("User32.dll")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        internal static extern UInt32 GetPixel(IntPtr hDC, int XPos, int YPos);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out POINT pt);

        public static Color32 GetColorFromCursor()
        {
            POINT cursorPos = new POINT(0, 0);
            if (GetCursorPos(out cursorPos))
            {
                IntPtr hdc = GetDC(new IntPtr(0));
                UInt32 pixel = GetPixel(hdc, cursorPos.X, cursorPos.Y);

                // GetPixel returns 0x00BBGGRR, so red is the low byte: 0x00336699 gives red 0x99,
                // green 0x66 and blue 0x33.
                byte red = (byte)(pixel & 0x000000FF);
                byte green = (byte)((pixel & 0x0000FF00) >> 8);
                byte blue = (byte)((pixel & 0x00FF0000) >> 16);

                ReleaseDC(new IntPtr(0), hdc);
                return new Color32(red, green, blue, 255);
            }

            // Alpha 0 marks a failed cursor lookup; a real black pixel comes back with alpha 255.
            return new Color32(0, 0, 0, 0);
        }
    }
}
