/*
 * A BasicPanel whose constructor only changes the border to a sunken three-dimensional frame.
 */
using Drawing = System.Drawing;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    public class BasicUIPanel : BasicPanel
    {
        public BasicUIPanel()
        {
            this.BorderStyle = BorderStyle.Fixed3D;
        }
    }
}
