using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers.UIControlHelpers
{
    /// <summary>
    /// A check box drawn as a slide switch: the track takes OnBackColor when checked and grey when
    /// not, with the knob on the right or left.
    /// </summary>
    public class ToggleBtn : CheckBox
    {
        public Color OnBackColor { get; set; } = Color.FromArgb(19, 113, 195);
        public Color OffBackColor { get; set; } = Color.Gray;
        public Color ToggleColor { get; set; } = Color.White;

        public ToggleBtn()
        {
            // Keeps the knob (height - 4) positive and leaves room for both end arcs. At 39x19 the
            // track arcs are 18 px and the knob 14 px.
            MinimumSize = new Size(39, 19);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Clears to the parent's colour so the corners outside the rounded track blend into
            // the container.
            g.Clear(Parent?.BackColor ?? BackColor);

            // One pixel less than Height keeps the arcs inside the drawable bounds.
            int height = Height - 1;
            int knob = height - 4;
            using (var track = new GraphicsPath())
            {
                track.AddArc(0, 0, height, height, 90, 180);
                track.AddArc(Width - height - 1, 0, height, height, 270, 180);
                track.CloseFigure();
                using (var brush = new SolidBrush(Enabled ? (Checked ? OnBackColor : OffBackColor) : SystemColors.ControlDark))
                {
                    g.FillPath(brush, track);
                }
            }

            // Checked puts the knob 3 px from the right edge, otherwise 2 px from the left. At
            // Width 39 and Height 19 that is x = 22 or x = 2.
            int x = Checked ? Width - knob - 3 : 2;
            using (var brush = new SolidBrush(ToggleColor))
            {
                g.FillEllipse(brush, new Rectangle(x, 2, knob, knob));
            }
        }
    }
}
