// A status strip label that takes the strip's spare width, never more, so long texts do not push the other labels out.
using System.Drawing;
using System.Windows.Forms;

namespace RestExcelAddIn
{
    public class SpringLabel : ToolStripStatusLabel
    {
        public override Size GetPreferredSize(Size constrainingSize)
        {
            Size size = base.GetPreferredSize(constrainingSize);
            ToolStrip owner = Owner;
            if (owner == null || IsOnOverflow || owner.Orientation == Orientation.Vertical)
            {
                return size;
            }

            // The owner's width less every other shown item; several spring labels share it.
            int width = owner.DisplayRectangle.Width;
            int springs = 0;
            foreach (ToolStripItem item in owner.Items)
            {
                if (!item.Available || item.IsOnOverflow)
                {
                    continue;
                }
                if (item is SpringLabel)
                {
                    springs++;
                    width -= item.Margin.Horizontal;
                }
                else
                {
                    width -= item.Width + item.Margin.Horizontal;
                }
            }
            if (springs > 1)
            {
                width /= springs;
            }
            size.Width = width < DefaultSize.Width ? DefaultSize.Width : width;
            return size;
        }
    }
}
