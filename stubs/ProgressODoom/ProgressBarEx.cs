// Stand-in for the ProgressODoom progress-bar control (an outside library that no registry serves),
// written from the callers in Aldaro (MainForm and its designer): a control that paints its
// Value between Minimum and Maximum with the painters it is given, and its Text (or the
// percentage) on top.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ProgressODoom
{
    /// <summary>
    /// Keeps Value clamped into Minimum..Maximum, each bound dragging the other along if they
    /// cross, and repaints whenever a painter attached through Watch reports a change. OnPaint
    /// draws the background (or BackColor), then the done strip inset by ProgressPadding plus one
    /// pixel, then the percentage or Text, then the border; Value 25 of 0..100 on a 100-pixel inset
    /// gives a 25-pixel strip. ProgressType and the Marquee properties only store their values.
    /// </summary>
    public enum ProgressType
    {
        Smooth
    }

    public class ProgressBarEx : Control
    {
        private int minimum = 0;
        private int maximum = 100;
        private int value = 0;
        private int progressPadding = 0;
        private bool showPercentage = false;
        private IProgressBackgroundPainter backgroundPainter;
        private IBorderPainter borderPainter;
        private IProgressPainter progressPainter;

        public ProgressBarEx()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            Size = new Size(150, 18);
        }

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; if (maximum < minimum) maximum = minimum; Value = this.value; }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; if (minimum > maximum) minimum = maximum; Value = this.value; }
        }

        /// <summary>
        /// Kept between Minimum and Maximum, as a progress bar keeps it.
        /// </summary>
        public int Value
        {
            get { return value; }
            set { this.value = Math.Max(minimum, Math.Min(maximum, value)); Invalidate(); }
        }

        public int ProgressPadding
        {
            get { return progressPadding; }
            set { progressPadding = value; Invalidate(); }
        }

        public bool ShowPercentage
        {
            get { return showPercentage; }
            set { showPercentage = value; Invalidate(); }
        }

        public ProgressType ProgressType { get; set; }
        public int MarqueePercentage { get; set; }
        public int MarqueeSpeed { get; set; }
        public int MarqueeStep { get; set; }

        public IProgressBackgroundPainter BackgroundPainter
        {
            get { return backgroundPainter; }
            set { backgroundPainter = Watch(backgroundPainter, value); }
        }

        public IBorderPainter BorderPainter
        {
            get { return borderPainter; }
            set { borderPainter = Watch(borderPainter, value); }
        }

        public IProgressPainter ProgressPainter
        {
            get { return progressPainter; }
            set { progressPainter = Watch(progressPainter, value); }
        }

        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        private T Watch<T>(T old, T painter) where T : class, IPainter
        {
            if (old != null) old.PropertiesChanged -= PainterChanged;
            if (painter != null) painter.PropertiesChanged += PainterChanged;
            Invalidate();
            return painter;
        }

        private void PainterChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle box = ClientRectangle;
            if (backgroundPainter != null)
                backgroundPainter.PaintBackground(box, g);
            else
                g.Clear(BackColor);

            Rectangle inner = Rectangle.Inflate(box, -progressPadding - 1, -progressPadding - 1);
            if (maximum > minimum && inner.Width > 0 && inner.Height > 0)
            {
                int width = (int)((long)inner.Width * (value - minimum) / (maximum - minimum));
                if (width > 0)
                {
                    Rectangle bar = new Rectangle(inner.X, inner.Y, width, inner.Height);
                    if (progressPainter != null)
                        progressPainter.PaintProgress(bar, g);
                    else
                        using (Brush b = new SolidBrush(SystemColors.Highlight)) g.FillRectangle(b, bar);
                }
            }

            string caption = showPercentage ? Percent() + " %" : Text;
            if (!string.IsNullOrEmpty(caption))
                TextRenderer.DrawText(g, caption, Font, box, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

            if (borderPainter != null)
                borderPainter.PaintBorder(box, g);
            base.OnPaint(e);
        }

        private int Percent()
        {
            return maximum > minimum ? (int)((long)(value - minimum) * 100 / (maximum - minimum)) : 0;
        }
    }
}
