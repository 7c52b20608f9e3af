/*
 * A tree view that passes every window message to TreeView except mouse moves, which it drops, and
 * background-erase requests, which it answers with a zero result without erasing.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Data.SQLite;

namespace ObmeLio
{
    internal class FlickerFreeTreeView : TreeView
    {
        private const int WM_ERASEBKGND = 0x14, WM_MOUSEMOVE = 0x200;

        protected override void WndProc(ref Message m)
        {
            if (WM_MOUSEMOVE == m.Msg)
            {

            }
            else if (m.Msg == WM_ERASEBKGND)
            {
                m.Result = IntPtr.Zero;
            }
            else
                base.WndProc(ref m);
        }
    }
}
