using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Aldaro
{
    /// <summary>
    /// A ListView that hosts child controls on sub-item cells (MainForm puts a progress bar in
    /// column 3 of every task row). Each control is laid on its cell's bounds again whenever the
    /// list is resized, a column is resized, items change, or the list scrolls.
    /// </summary>
    public class ListViewHost : ListView
    {
        private class EmbeddedControl
        {
            public Control Control;
            public int Column;
            public int Row;
        }

        private readonly List<EmbeddedControl> embeddedControls = new List<EmbeddedControl>();

        /// <summary>
        /// Scrolling raises no event a ListView subclass can rely on under every platform, so the
        /// cells are checked at this pace while controls are embedded.
        /// </summary>
        private readonly Timer layoutTimer = new Timer();

        public ListViewHost()
        {
            layoutTimer.Interval = 200;
            layoutTimer.Tick += new EventHandler(layoutTimer_Tick);
        }

        public void AddEmbeddedControl(Control c, int col, int row)
        {
            EmbeddedControl ec = new EmbeddedControl();
            ec.Control = c;
            ec.Column = col;
            ec.Row = row;
            embeddedControls.Add(ec);

            c.Click += new EventHandler(embeddedControl_Click);
            Controls.Add(c);
            c.BringToFront();
            PlaceControl(ec);
            layoutTimer.Enabled = true;
        }

        public void RemoveEmbeddedControl(Control c)
        {
            if (c == null)
            {
                return;
            }
            for (int i = 0; i < embeddedControls.Count; i++)
            {
                if (embeddedControls[i].Control == c)
                {
                    c.Click -= new EventHandler(embeddedControl_Click);
                    Controls.Remove(c);
                    embeddedControls.RemoveAt(i);
                    break;
                }
            }
            if (embeddedControls.Count == 0)
            {
                layoutTimer.Enabled = false;
            }
        }

        public Control GetEmbeddedControl(int col, int row)
        {
            foreach (EmbeddedControl ec in embeddedControls)
            {
                if (ec.Row == row && ec.Column == col)
                {
                    return ec.Control;
                }
            }
            return null;
        }

        private void PlaceControl(EmbeddedControl ec)
        {
            if (ec.Row >= Items.Count || ec.Column >= Columns.Count || View != View.Details)
            {
                ec.Control.Visible = false;
                return;
            }

            ListViewItem item = Items[ec.Row];
            Rectangle cell = item.SubItems.Count > ec.Column ? item.SubItems[ec.Column].Bounds : Rectangle.Empty;
            if (cell.IsEmpty)
            {
                // A cell without a sub-item: work it out from the row and the column widths.
                Rectangle rowBounds = item.Bounds;
                int x = rowBounds.X;
                for (int i = 0; i < ec.Column; i++)
                {
                    x += Columns[i].Width;
                }
                cell = new Rectangle(x, rowBounds.Y, Columns[ec.Column].Width, rowBounds.Height);
            }
            cell.Width = Columns[ec.Column].Width;
            cell.Inflate(-1, -1);

            // Rows scrolled above the first visible item, or below the list, are hidden.
            ListViewItem top = TopItem;
            bool visible = cell.Width > 0 && cell.Height > 0 && cell.Bottom <= ClientSize.Height
                && (top == null || ec.Row >= top.Index);
            if (visible && ec.Control.Bounds != cell)
            {
                ec.Control.Bounds = cell;
            }
            ec.Control.Visible = visible;
        }

        private void PlaceControls()
        {
            foreach (EmbeddedControl ec in embeddedControls)
            {
                PlaceControl(ec);
            }
        }

        private void layoutTimer_Tick(object sender, EventArgs e)
        {
            PlaceControls();
        }

        /// <summary>
        /// A click on an embedded control selects its row, as a click on the cell would.
        /// </summary>
        private void embeddedControl_Click(object sender, EventArgs e)
        {
            foreach (EmbeddedControl ec in embeddedControls)
            {
                if (ec.Control == sender && ec.Row < Items.Count)
                {
                    Items[ec.Row].Selected = true;
                    Items[ec.Row].Focused = true;
                    break;
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            PlaceControls();
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            PlaceControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                layoutTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
