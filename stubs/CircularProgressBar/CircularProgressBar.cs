// Stand-in for the CircularProgressBar control (no package of it is served here): a ring in
// OuterColor with an arc in ProgressColor for Value out of 100, and the members DiskInfo sets.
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
            set { this.value = value; Invalidate(); }
        }
        public int ProgressWidth { get; set; }
        public Color InnerColor { get; set; }
        public Color ProgressColor { get; set; }
        public Color OuterColor { get; set; }
        public string SubscriptText { get; set; }
        public string SuperscriptText { get; set; }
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
