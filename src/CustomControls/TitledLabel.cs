/*
 * Paints a bold title line, an optional gray rule under it, and then the control's text wrapped in
 * a rectangle below. The title and the text are both inset by TextMargin. Setting Title or Text
 * repaints the control.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.CustomControls
{
    /// <summary>
    /// A label with a bold title line above its text, optionally underlined.
    /// </summary>
    public class TitledLabel : Control
    {
        private string title = string.Empty;

        public string Title
        {
            get { return title; }
            set
            {
                // A null title is stored as empty, so OnPaint can always read title.Length.
                title = value ?? string.Empty;
                Invalidate();
            }
        }

        /// <summary>
        /// Neither DrawLine nor TextMargin calls Invalidate, so a change to either only shows at
        /// the next repaint.
        /// </summary>
        public bool DrawLine { get; set; }

        public int TextMargin { get; set; }

        protected override void OnTextChanged(System.EventArgs e)
        {
            Invalidate();
            base.OnTextChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var bold = new Font(Font, FontStyle.Bold))
            using (var brush = new SolidBrush(ForeColor))
            {
                // An empty title is measured as a single space, so the text still starts one bold
                // line down.
                var titleHeight = (int)e.Graphics.MeasureString(title.Length > 0 ? title : " ", bold).Height;
                e.Graphics.DrawString(title, bold, brush, TextMargin, 0);
                if (DrawLine)
                {
                    e.Graphics.DrawLine(Pens.Gray, TextMargin, titleHeight, Width - TextMargin, titleHeight);
                }

                // For example, margin 4, width 200, height 60 and a title height of 15 put the
                // text box at (4, 19), sized 192 by 41.
                e.Graphics.DrawString(Text, Font, brush, new RectangleF(TextMargin, titleHeight + TextMargin, Width - 2 * TextMargin, Height - titleHeight - TextMargin));
            }

            base.OnPaint(e);
        }
    }
}
