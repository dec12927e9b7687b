/*
 * Lets a borderless window be resized from its right, bottom and bottom-right edge elements and
 * moved by dragging, and shows the matching resize cursor over each edge. The sender's Name
 * chooses both the cursor and the sizing edge, so displayResizeCursor and resizeWindow must keep
 * the same three names. Resizing hands the drag to the Windows sizing loop through a WM_SYSCOMMAND
 * message.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace TorvoLix
{
    /// <summary>
    /// Resizing and moving for the borderless windows, by the Rectangles named right, bottom and
    /// bottomRight on their edges and Dragger on their title bar.
    /// </summary>
    public class WindowResizer
    {
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_SIZE = 0xF000;
        private readonly Window window;

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public WindowResizer(Window window)
        {
            this.window = window;
        }

        public void displayResizeCursor(object sender)
        {
            // A sender that is not a FrameworkElement gives a null name and falls to the arrow
            // cursor.
            switch ((sender as FrameworkElement)?.Name)
            {
                case "right": window.Cursor = Cursors.SizeWE; break;
                case "bottom": window.Cursor = Cursors.SizeNS; break;
                case "bottomRight": window.Cursor = Cursors.SizeNWSE; break;
                default: window.Cursor = Cursors.Arrow; break;
            }
        }

        public void resetCursor()
        {
            window.Cursor = Cursors.Arrow;
        }

        public void resizeWindow(object sender)
        {
            // The edge codes of WM_SIZING: WMSZ_RIGHT, WMSZ_BOTTOM and WMSZ_BOTTOMRIGHT.
            int edge;
            // Any other name, or a sender that is not a FrameworkElement, leaves the window
            // untouched.
            switch ((sender as FrameworkElement)?.Name)
            {
                case "right": edge = 2; break;
                case "bottom": edge = 6; break;
                case "bottomRight": edge = 8; break;
                default: return;
            }
            // Frees the mouse capture the element took on button-down, so the sizing loop started
            // next gets the mouse.
            ReleaseCapture();
            // SC_SIZE plus the edge code picks the edge to drag; bottomRight gives 0xF000 + 8 =
            // 0xF008.
            SendMessage(new WindowInteropHelper(window).Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + edge), IntPtr.Zero);
        }

        public void dragWindow()
        {
            // WPF's DragMove works only while the left mouse button is down, so call it from a
            // left-button press handler.
            window.DragMove();
        }
    }
}
