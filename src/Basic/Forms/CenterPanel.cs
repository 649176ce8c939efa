/*
 * A bordered panel that lays out its children with a centered FlowLayout and takes its default
 * size from its first child.
 */
using System.Windows.Forms;
using System.Drawing;
using Drawing = System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    public class CenterPanel : BasicUIPanel
    {
        /// <summary>
        /// Sized after the first child control, or the base default while the panel is empty.
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                if (this.Controls.Count == 0)
                {
                    return base.DefaultSize;
                }
                return this.Controls[0].Size;
            }
        }

        public CenterPanel()
        {
            FlowLayout flow = new FlowLayout(this, FlowLayout.CENTER);
        }

        /// <summary>
        /// Adds the control and sets the client area to the control's size, so the panel fits
        /// around it.
        /// </summary>
        public CenterPanel(Control control)
            : this()
        {
            this.Controls.Add(control);
            this.ClientSize = control.Size;
        }
    }
}
