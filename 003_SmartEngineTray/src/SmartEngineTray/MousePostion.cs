/*
 * Reads the screen cursor position with GetCursorPos into a native-layout POINT, whose implicit
 * operator converts it to a WPF Point so GetCursorPosition can return it directly.
 */
using System.Windows;
using System.Runtime.InteropServices;

namespace SmartEngineTray
{
    public class MousePostion
    {
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        public struct POINT
        {
            public int X;
            public int Y;

            public static implicit operator Point(POINT point)
            {
                return new Point(point.X, point.Y);
            }
        }

        public static Point GetCursorPosition()
        {
            POINT lpPoint;
            GetCursorPos(out lpPoint);
            return lpPoint;
        }
    }
}
