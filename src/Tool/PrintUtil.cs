/*
 * Prints, page-sets and previews a single control. The control is wrapped in a PrintSheet that is
 * created on first use, and the sheet is handed to one ControlPrintDocument. The three dialogs all
 * reuse that same document and differ only in its Previewing flag. The Header, Footer, font and
 * disclaimer setters forward to the sheet and create it if needed. Replacing the control disposes
 * the old sheet and points the document at a new one. Dispose releases the sheet and the document.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.JLog;
using Utils = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
    public class PrintUtil : System.IDisposable
    {
        Control control;
        PrintDocument printDocument;
        PrintSheet sheet;
        bool disposed;

        private PrintSheet Sheet
        {
            get
            {
                // The sheet is built lazily and cached. A control with no parent, or no control at
                // all, gives a sheet straight away.
                if (sheet == null)
                {
                    if (control != null)
                    {
                        Control parent = control.Parent;
                        if (parent != null)
                        {
                            Log.Error = "Control MUST be offline. (i.e. NO Parent)";
                            // A control that still has a parent is logged as an error and then
                            // detached, so the sheet can take it as its contents.
                            parent.Controls.Remove(control);
                        }

                        if (control is Form)
                        {
                            Log.Error = "Control may not be a Form";
                            // A Form yields null and nothing is cached, so every later access
                            // checks again and logs again, and the setters below do nothing.
                            return null;
                        }
                    }

                    sheet = new PrintSheet();
                    sheet.Contents = control;
                }
                return sheet;
            }
        }

        public virtual string Header
        {
            set
            {
                // Reading Sheet here may create the sheet, so settings made before printing are
                // kept on it.
                if (Sheet != null)
                {
                    Sheet.Header = value;
                }
            }
        }

        public virtual string Footer
        {
            set
            {
                if (Sheet != null)
                {
                    Sheet.Footer = value;
                }
            }
        }

        public Font HeaderFont
        {
            set
            {
                if (Sheet != null)
                {
                    Sheet.HeaderFont = value;
                }
            }
        }

        public Font FooterFont
        {
            set
            {
                if (Sheet != null)
                {
                    Sheet.FooterFont = value;
                }
            }
        }

        public bool ShowDisclaimerAndCopyright
        {
            set
            {
                if (Sheet != null)
                {
                    Sheet.ShowDisclaimerAndCopyright = value;
                }
            }
        }

        public PrintUtil()
        {
        }

        public PrintUtil(Control aControl)
        {
            control = aControl;
        }

        public void Print()
        {
            PrintDialog dlg = new PrintDialog();
            // Passing false clears a Previewing flag that an earlier Preview may have left set.
            dlg.Document = GetPrintDocument(false);

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                dlg.Document.Print();
            }

            dlg.Dispose();
        }

        public void PageSetup()
        {
            PageSetupDialog dlg = new PageSetupDialog();
            dlg.EnableMetric = true;
            // The same document object is used by Print and Preview, so page settings chosen here
            // carry over to them.
            dlg.Document = GetPrintDocument(false);
            dlg.ShowDialog();
            dlg.Dispose();
        }

        public void Preview()
        {
            PrintPreviewDialog dlg = new PrintPreviewDialog();
            // The document is marked as previewing only for this dialog; Print and PageSetup set
            // the flag back to false.
            dlg.Document = GetPrintDocument(true);
            dlg.TopMost = true;
            PrintController controller = dlg.Document.PrintController;
            // Mono's preview keeps the status controller that its print dialog leaves on the
            // document, and so printed instead of previewing after a print; it also leaves its own
            // controller on the document. The preview starts from none, the document gets its own back.
            dlg.Document.PrintController = null;
            dlg.ShowDialog();
            dlg.Document.PrintController = controller;
            dlg.Dispose();
        }

        public Control Control
        {
            get { return control; }
            set
            {
                // Assigning the same control again keeps the current sheet instead of rebuilding
                // it.
                if (!object.ReferenceEquals(control, value))
                {
                    DisposeSheet();

                    // After the old sheet is gone, reading Sheet builds a new one around the new
                    // control, and the existing document (or a newly made one) is pointed at it.
                    control = value;
                    ((ControlPrintDocument)GetPrintDocument(false)).Control = Sheet;
                }
            }
        }

        private PrintDocument GetPrintDocument(bool preview)
        {
            if (printDocument == null)
            {
                // The document is made once, from whatever Sheet gives at that moment, and is
                // reused until Dispose.
                printDocument = new ControlPrintDocument(Sheet);
            }

            ((ControlPrintDocument)printDocument).Previewing = preview;
            return printDocument;
        }

        private void DisposeSheet()
        {
            if (sheet != null)
            {
                if (sheet.InvokeRequired)
                {
                    // Invoke waits, so the sheet is disposed on its own UI thread and is already
                    // null when this call returns.
                    sheet.Invoke(new MethodInvoker(DisposeSheet));
                }
                else
                {
                    // Contents is cleared first, so the sheet is disposed with no control still
                    // assigned to it.
                    sheet.Contents = null;
                    sheet.Dispose();
                    sheet = null;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        protected bool IsDisposed
        {
            get { return disposed; }
        }

        private void Dispose(bool disposing)
        {
            // Logged through Log.Finalize on both paths, naming which path ran.
            Log.Finalize = (disposing ? "Dispose " : "Finalize ") + Utils.Id(this);

            if (!IsDisposed)
            {
                // The sheet is a control and is only released from Dispose, never from the
                // finalizer thread.
                if (disposing)
                {
                    DisposeSheet();
                }
                // Unlike the sheet, the print document is disposed on the finalizer path as well.
                if (printDocument != null)
                {
                    printDocument.Dispose();
                    printDocument = null;
                }

                if (disposing)
                {
                    // After a full Dispose the finalizer is no longer needed, and the disposed
                    // flag also makes later calls do nothing.
                    System.GC.SuppressFinalize(this);
                }

                control = null;
                disposed = true;
            }
        }

        ~PrintUtil()
        {
            Dispose(false);
        }

        #endregion
    }
}
