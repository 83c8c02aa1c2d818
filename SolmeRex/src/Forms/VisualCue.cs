/*
 * Draws and erases an insertion-point cue on a ListBox by painting two adjacent one-pixel lines
 * straight onto the screen in an inverting raster mode. Draw paints the cue for an index and
 * records it in Index; Clear draws that same index again, which inverts the pixels back, and then
 * resets Index. Draw does not erase an earlier cue, so callers must call Clear before drawing at a
 * new index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolmeRex.Forms
{
    public class VisualCue
    {
        public const int NoVisualCue = -1;

        /// <summary>
        /// Passed to SetROP2 so the lines invert the pixels under them; drawing the same lines
        /// twice restores the screen.
        /// </summary>
        private const int InvertDrawMode = 6;

        /// <summary>
        /// Holds the index last drawn, or NoVisualCue when no cue is showing.
        /// </summary>
        public int Index { get; private set; } = NoVisualCue;

        private ListBox _listBox;

        public VisualCue(ListBox listBox)
        {
            _listBox = listBox;
        }

        public void Clear()
        {
            if (Index != NoVisualCue)
            {
                // Repeating the recorded drawing inverts the lines away.
                Draw(Index);
                Index = NoVisualCue;
            }
        }
        
        public void Draw(int itemIndex)
        {
            Point
                topStart,
                topEnd,
                bottomStart,
                bottomEnd;
            Rectangle Rectangle;

            // A sorted list has no meaningful insertion point, so a two-pixel vertical line runs
            // down its whole left edge instead.
            if (_listBox.Sorted)
            {
                Rectangle = _listBox.ClientRectangle;
                Rectangle = _listBox.RectangleToScreen(Rectangle);
                topStart = new Point(Rectangle.Left, Rectangle.Top);
                topEnd = new Point(Rectangle.Left, Rectangle.Bottom);
                bottomStart = new Point(Rectangle.Left+1, Rectangle.Top);
                bottomEnd = new Point(Rectangle.Left+1, Rectangle.Bottom);
            }
            else
            {
                if (_listBox.Items.Count == 0)
                    Rectangle = _listBox.ClientRectangle;
                else if (itemIndex < _listBox.Items.Count)
                    Rectangle = _listBox.GetItemRectangle(itemIndex);
                else
                {
                    // Past the end, the line sits just below the last item: with Y=52 and
                    // Height=13 it moves to 65.
                    Rectangle = _listBox.GetItemRectangle(_listBox.Items.Count - 1);
                    Rectangle.Y += Rectangle.Height;
                }

                // Lifts the line one pixel onto the item boundary, then clamps it so it stays
                // inside the client area.
                Rectangle.Y -= 1;
                if (Rectangle.Y < _listBox.ClientRectangle.Y)
                    Rectangle.Y = _listBox.ClientRectangle.Y;
                Rectangle = _listBox.RectangleToScreen(Rectangle);


                topStart =
                    new Point(Rectangle.Left, Rectangle.Top);
                topEnd =
                    new Point(Rectangle.Right, Rectangle.Top);
                bottomStart =
                    new Point(Rectangle.Left, Rectangle.Top+1);
                bottomEnd =
                    new Point(Rectangle.Right, Rectangle.Top+1);
            }
        
            // Gets a device context for the whole screen, because the points were converted to
            // screen coordinates.
            IntPtr hdc = Win32.GetDC(IntPtr.Zero);
            Win32.SetROP2(hdc, InvertDrawMode);
            Win32.MoveToEx(hdc, topStart.X, topStart.Y, IntPtr.Zero);
            Win32.LineTo(hdc, topEnd.X, topEnd.Y);
            Win32.MoveToEx(hdc, bottomStart.X, bottomStart.Y, IntPtr.Zero);
            Win32.LineTo(hdc, bottomEnd.X, bottomEnd.Y);
            Win32.ReleaseDC(IntPtr.Zero, hdc);
            Index = itemIndex;
        }
    }
}
