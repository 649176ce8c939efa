/*
 * A test window that holds two tabs. One renders the owner form through ControlPrintTool.Panel,
 * and the other renders its view areas through ViewAreaPrintTool.Panel. Both panels are built
 * around the form passed to the constructor.
 */
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
    /// <summary>
    /// A testbed tool to try out the rendering of a VisibleForm
    /// </summary>
    public class PrintTool : EasyForm
    {
        public PrintTool(Form owner)
        {
            // Owner must be set before InitControl, because both tab panels are constructed with
            // it.
            Owner = owner;
            InitControl();

            Show();
            TopMost = false;
        }

        private void InitControl()
        {
            Font = FontFactory.PreferredFont;
            Text = "Print Tool Test";

            TabControl tabs = new TabControl();
            tabs.Appearance = TabAppearance.Normal;
            tabs.Dock = DockStyle.Fill;
            Controls.Add(tabs);

            TabPage tabPage;
            Control ctrl;

            tabPage = new TabPage("Print Screen Form");
            ctrl = new ControlPrintTool.Panel(Owner, true);
            ctrl.Dock = DockStyle.Fill;
            tabPage.Controls.Add(ctrl);
            tabs.Controls.Add(tabPage);

            tabPage = new TabPage("Print ViewAreas");
            ctrl = new ViewAreaPrintTool.Panel(Owner);
            ctrl.Dock = DockStyle.Fill;
            tabPage.Controls.Add(ctrl);
            tabs.Controls.Add(tabPage);

            // The client size is scaled through Basic.Resources.Scale, so 240 x 120 grows on
            // scaled displays.
            ClientSize = Basic.Resources.Scale(new Size(240, 120));
        }
    }
}
