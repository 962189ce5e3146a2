/*
 * Combo box whose items are drawn by hand at a fixed height, with a solid BorderColor border
 * painted over the native frame after every paint message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers.UIControlHelpers
{
    public class BorderedComboBox : ComboBox
    {
        public Color BorderColor { get; set; } = Color.Black;

        public BorderedComboBox()
        {
            // DropDownList makes the box non-editable, so the closed box and the list items are
            // both drawn through OnDrawItem.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.Font = new Font("Microsoft Sans Serif", 9);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();

            // Index is -1 when there is no item to draw, such as an empty selection, so only the
            // background and focus rectangle appear.
            if (e.Index >= 0)
            {
                string text = this.GetItemText(this.Items[e.Index]);
                Color textColor = (e.State & DrawItemState.Selected) == DrawItemState.Selected
                    ? SystemColors.HighlightText
                    : this.ForeColor;

                TextRenderer.DrawText(e.Graphics, text, this.Font, e.Bounds, textColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }

            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }

        protected override void WndProc(ref Message m)
        {
            // The border is drawn after the base painting so it sits on top; Graphics.FromHwnd
            // covers the whole control, not just the invalidated area.
            base.WndProc(ref m);

            if (m.Msg == 0x000F) // WM_PAINT
            {
                using (Graphics g = Graphics.FromHwnd(this.Handle))
                {
                    ControlPaint.DrawBorder(g, this.ClientRectangle, BorderColor, ButtonBorderStyle.Solid);
                }
            }
        }
    }
}
