// Stand-in for the CircularProgressBar control (no package of it is served here): a ring in
// OuterColor with an arc in ProgressColor for Value out of 100, and the members DiskInfo sets.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CircularProgressBar
{
    public class CircularProgressBar : Control
    {
        int value;

        public int Value
        {
            get { return value; }
            set { this.value = Math.Max(0, Math.Min(100, value)); Invalidate(); }
        }
        public int ProgressWidth { get; set; } = 10;
        public Color InnerColor { get; set; } = Color.Transparent;
        public Color ProgressColor { get; set; } = Color.Blue;
        public Color OuterColor { get; set; } = Color.Gray;
        public string SubscriptText { get; set; } = "";
        public string SuperscriptText { get; set; } = "";
        public Font SecondaryFont { get; set; }
        public Color SuperscriptColor { get; set; }

        public CircularProgressBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            BackColor = Color.Transparent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle ring = new Rectangle(ProgressWidth / 2, ProgressWidth / 2, Width - ProgressWidth - 1, Height - ProgressWidth - 1);
            if (ring.Width <= 0 || ring.Height <= 0)
            {
                return;
            }
            if (InnerColor != Color.Transparent)
            {
                using (Brush inner = new SolidBrush(InnerColor))
                {
                    e.Graphics.FillEllipse(inner, ring);
                }
            }
            using (Pen outer = new Pen(OuterColor, ProgressWidth))
            using (Pen progress = new Pen(ProgressColor, ProgressWidth))
            {
                e.Graphics.DrawEllipse(outer, ring);
                if (value > 0)
                {
                    e.Graphics.DrawArc(progress, ring, -90, value * 360f / 100);
                }
            }
        }
    }
}
