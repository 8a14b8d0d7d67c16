/*
 * Label that keeps AutoSize off and resizes its own height to fit word-wrapped text at its current
 * width whenever the text, font, size or padding change. GetProposedSize does the measuring and
 * also backs GetPreferredSize, so layout code sees the same size. When the label is docked Left,
 * Right or Fill, it takes the row height or the parent's height instead.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Tortador.Ui
{
    public class GrowLabel : Label
    {
        // This label arises from the fact that .NET label autosize property is crap
        // http://stackoverflow.com/questions/1909278/auto-size-of-label-with-full-dock-in-panel
        private bool mGrowing;

        public GrowLabel()
        {
            base.AutoSize = false;
        }

        private void ResizeLabel()
        {
            if (mGrowing) return;
            try
            {
                mGrowing = true;
                var sz = GetProposedSize();
                Width = sz.Width;
                Height = sz.Height;
            }
            finally
            {
                mGrowing = false;
            }
        }

        /// <summary>
        /// Hides the base property and pins it to false, and AutoSize likewise ignores its setter,
        /// so neither can be switched back on from outside.
        /// </summary>
        public new bool UseCompatibleTextRendering { get { return false; } set { } }

        public override bool AutoSize { get { return false; } set { } }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return GetProposedSize();
        }

        private Size GetProposedSize()
        {
            // Measures at the width left after horizontal padding, with unbounded height; with a
            // width of 100 and padding of 5 on each side, text wraps at 90 and the vertical
            // padding is added to the measured height.
            var maxSize = new Size(Width - Padding.Left - Padding.Right, int.MaxValue);
            maxSize = TextRenderer.MeasureText(Text, Font, maxSize, TextFormatFlags.WordBreak);
            var result = new Size(Width, maxSize.Height + Padding.Top + Padding.Bottom);
            //If we have no parent, we cant do anything
            if (Parent == null)
            {
                return result;
            }

            //If we have a parent, and we are a table
            //Just grab our height value
            var parent = Parent as TableLayoutPanel;
            // Left, Right and Fill docking reach this branch; Top, Bottom and None keep the
            // measured text height.
            if (parent != null && Dock != DockStyle.None && Dock != DockStyle.Top && Dock != DockStyle.Bottom)
            {
                // Inside a TableLayoutPanel, the height comes from the row that holds the label's
                // cell.
                var cell = parent.GetPositionFromControl(this);
                var heights = parent.GetRowHeights();
                result = new Size(Width, heights[cell.Row]);
            }

            else if (Dock != DockStyle.None && Dock != DockStyle.Top && Dock != DockStyle.Bottom)
            {
                result = new Size(Width, Parent.Height);
            }

            return result;
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            ResizeLabel();
        }

        protected override void OnFontChanged(System.EventArgs e)
        {
            base.OnFontChanged(e);
            ResizeLabel();
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            ResizeLabel();
        }

        protected override void OnPaddingChanged(System.EventArgs e)
        {
            base.OnPaddingChanged(e);
            ResizeLabel();
        }
    }
}
