/*
 * Shows a small window with Print, Page Setup and Preview buttons, all acting on one control
 * through a PrintUtil shared by every panel. The constructors differ in how the window appears.
 * The control-only overloads block in ShowDialog until the window closes, while the owner overload
 * shows it modelessly above its owner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
	public class ControlPrintTool : EasyForm
	{
		public ControlPrintTool(Control aControl)
      : this(aControl, true)
		{
		}

    public ControlPrintTool(Control aControl, bool decorate)
    {
      InitControl(aControl, decorate);
      TopMost = true;
      CenterToScreen();
      // The constructor does not return until the dialog is closed.
      ShowDialog();
    }

    public ControlPrintTool(Form owner, Control aControl)
    {
      Owner = owner;
      InitControl(aControl, true);
      base.Show();
      CenterToScreen();
      TopMost = true;
    }

    private void InitControl(Control aControl, bool decorate)
		{
      Font = FontFactory.PreferredFont;
      Text = "Print";

      Control panel = new Panel(aControl, decorate);
      panel.Dock = DockStyle.Fill;
      Controls.Add(panel);

			ClientSize = Resources.Scale(new Size(160, 100));
		}

    public class Panel : BasicUIPanel
    {
      /// <summary>
      /// Static, so all panels share it, and the control set by the newest panel is the one that
      /// gets printed.
      /// </summary>
      static PrintUtil printUtil;

      #region Constructor
      public Panel(Control aControl, bool decorate)
      {
        if (printUtil == null) printUtil = new PrintUtil();
        printUtil.Control = aControl;
        // Decoration sets a header and a footer holding machine name, user name and a date from
        // Msg.Date. Without it, the shared PrintUtil keeps whatever header and footer an earlier
        // panel set.
        if (decorate)
        {
          printUtil.Header = "Zentevik Medical Systems.\nVCS Print Demo.";
          printUtil.Footer = Environment.MachineName + " " + Environment.UserName + "\n" + 
            Msg.Date("ddd-dd-MMMM-yyyy HH:mm");
        }

        new GridLayout(this, 0, 1, 2, 2);
        Controls.Add(new PrintButton());
        Controls.Add(new PageSetupButton());
        Controls.Add(new PrintPreviewButton());
      }

      protected override void Dispose(bool disposing)
      {
        // Unbinds the control from the shared PrintUtil when the panel goes away.
        if (printUtil != null) printUtil.Control = null;
        base.Dispose(disposing);
      }
      #endregion

      private class PrintButton : EasyButton
      {
        public PrintButton()
          : base("Print...")
        {}

        public override void Action(object sender, EventArgs e)
        {
          try
          {
            // Only printing catches and logs its exceptions; page setup and preview let theirs
            // propagate.
            printUtil.Print();
          }
          catch(Exception e2)
          {
            JLog.Info = e2;
          }
        }
      }
      private class PageSetupButton : EasyButton
      {
        public PageSetupButton()
          : base("Page Setup ...")
        {}

        public override void Action(object sender, EventArgs e)
        {
          printUtil.PageSetup();
        }
      }
      private class PrintPreviewButton : EasyButton
      {
        public PrintPreviewButton()
          : base("Preview ...")
        {}

        public override void Action(object sender, EventArgs e)
        {
          printUtil.Preview();
        }
      }
    }
	}
}
