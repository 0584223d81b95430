/*
 * Collects the bounds of every display monitor through the Win32 EnumDisplayMonitors call, in the
 * order the system reports them.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace TriviaNightPlayer
{
    internal static class MonitorBounds
    {
        [StructLayout(LayoutKind.Sequential)] public struct Rect
        { public int Left, Top, Right, Bottom; }

        [DllImport("user32.dll")] private static extern bool EnumDisplayMonitors(
            nint dc, nint clip, MonitorCallback callback, nint data);
        private delegate bool MonitorCallback(nint monitor, nint dc, ref Rect rect, nint data);

        public static List<Rect> All()
        {
            var result = new List<Rect>();
            // Returning true from the callback lets the enumeration continue to the next monitor.
            EnumDisplayMonitors(0, 0, (_, _, ref r, _) => { result.Add(r); return true; }, 0);
            return result;
        }
    }
}
