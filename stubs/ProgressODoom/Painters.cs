// Stand-in for the ProgressODoom painters (an outside library that no registry serves), written
// from the callers in Aldaro: the background, border and progress painters that MainForm and
// its designer hand to ProgressBarEx, with the members they set.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ProgressODoom
{
    public interface IPainter
    {
        event EventHandler PropertiesChanged;
    }

    public interface IProgressBackgroundPainter : IPainter
    {
        void PaintBackground(Rectangle box, Graphics g);
    }

    public interface IBorderPainter : IPainter
    {
        void PaintBorder(Rectangle box, Graphics g);
    }

    public interface IProgressPainter : IPainter
    {
        void PaintProgress(Rectangle box, Graphics g);
    }

    public interface IGlossPainter : IPainter
    {
        void PaintGloss(Rectangle box, Graphics g);
    }

    public abstract class Painter : IPainter
    {
        private Color color;

        public event EventHandler PropertiesChanged;

        public Color Color
        {
            get { return color; }
            set { color = value; OnPropertiesChanged(); }
        }

        protected void OnPropertiesChanged()
        {
            if (PropertiesChanged != null) PropertiesChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Fills the whole bar with one colour.
    /// </summary>
    public class PlainBackgroundPainter : Painter, IProgressBackgroundPainter
    {
        public PlainBackgroundPainter()
        {
            Color = Color.White;
        }

        public void PaintBackground(Rectangle box, Graphics g)
        {
            using (Brush b = new SolidBrush(Color)) g.FillRectangle(b, box);
        }
    }

    /// <summary>
    /// Draws a 3D border of the given style round the bar.
    /// </summary>
    public class StyledBorderPainter : Painter, IBorderPainter
    {
        private Border3DStyle border3D = Border3DStyle.Flat;

        public Border3DStyle Border3D
        {
            get { return border3D; }
            set { border3D = value; OnPropertiesChanged(); }
        }

        public void PaintBorder(Rectangle box, Graphics g)
        {
            ControlPaint.DrawBorder3D(g, box, border3D);
        }
    }

    /// <summary>
    /// Fills the done part with a vertical gradient of its colour, then lets the optional gloss
    /// and border painters draw on it.
    /// </summary>
    public class JavaProgressPainter : Painter, IProgressPainter
    {
        private IGlossPainter glossPainter;
        private IBorderPainter progressBorderPainter;

        public JavaProgressPainter()
        {
            Color = Color.SkyBlue;
        }

        public IGlossPainter GlossPainter
        {
            get { return glossPainter; }
            set { glossPainter = value; OnPropertiesChanged(); }
        }

        public IBorderPainter ProgressBorderPainter
        {
            get { return progressBorderPainter; }
            set { progressBorderPainter = value; OnPropertiesChanged(); }
        }

        public void PaintProgress(Rectangle box, Graphics g)
        {
            using (Brush b = new LinearGradientBrush(box, ControlPaint.Light(Color), Color, LinearGradientMode.Vertical))
                g.FillRectangle(b, box);
            if (glossPainter != null) glossPainter.PaintGloss(box, g);
            if (progressBorderPainter != null) progressBorderPainter.PaintBorder(box, g);
        }
    }
}
