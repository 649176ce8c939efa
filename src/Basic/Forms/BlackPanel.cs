/*
 * A BasicPanel whose constructor replaces the panel background color with black.
 */
using System.Windows.Forms;
using System.Drawing;
using Drawing = System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    public class BlackPanel : BasicPanel
    {
        public BlackPanel()
        {
            this.BackColor = Color.Black;
        }
    }
}
