/*
 * A log window that shows JLog output and controls JLog's settings. The constructor registers the
 * form as JLog.Client, and strings assigned to its Text property are appended to a monospaced box.
 * Writes from other threads are moved to the UI thread first. Each string is filtered against the
 * text box at the bottom. The bottom panel also toggles Notifier.LogCallbacks and the LogFinalize
 * bit of JLog.LogFlags, and a combo box picks the overall flag value. Disposing the form removes
 * it as the client.
 */
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
    public class LogTool : EasyForm, IText
    {
        /// <summary>
        /// LogNone, LogError and LogAll are assigned to JLog.LogFlags as whole values, while
        /// LogFinalize is a single bit that FinalizeButton sets or clears.
        /// </summary>
        const int LogAll = 247;
        const int LogNone = 0;
        const int LogError = 1;
        const int LogFinalize = 8;

        RichTextBox logTextBox;
        EasyTextBox filterTextBox;

        /// <summary>
        /// The last non-"." message, so that a following message containing "times" can be shown
        /// when that earlier message matched the filter.
        /// </summary>
        string lastMessage = "";

        public LogTool()
        {
            InitControl();
            // The Text setter ignores every value until the form's handle exists, and Show below
            // creates it, so messages arriving before then are not shown.
            Basic.Log.JLog.Client = this;	// used by JLog

            Show();
            TopMost = true;
            // Matches the "All logging" item that LogComboBox selects when it is built.
            Basic.Log.JLog.LogFlags = LogAll;
        }

        protected override Size DefaultSize
        {
            get { return Basic.Resources.Scale(new Size(470, 240)); }
        }

        private void InitControl()
        {
            Font = FontFactory.PreferredFont;
            // base.Text sets the window caption, because this class's own Text setter appends to
            // the log box instead.
            base.Text = "LogTool";
            new Basic.Layout.BorderLayout(this, 2, 2);
            logTextBox = new EasyRichTextBox();
            logTextBox.Font = FontFactory.Create(FontFamily.GenericMonospace.Name, FontFactory.PreferredFontSize, FontStyle.Regular);
            logTextBox.Tag = "CENTER";
            logTextBox.Multiline = true;
            logTextBox.WordWrap = false;
            logTextBox.MaxLength = 32000;
            logTextBox.SelectionAlignment = HorizontalAlignment.Left;
            logTextBox.ScrollBars = RichTextBoxScrollBars.Both;
            // Preloads the text JLog already holds in History, so the window also shows messages
            // sent before it opened.
            logTextBox.Text = Basic.Log.JLog.History;

            Controls.Add(logTextBox);

            Button clearButton = new EasyButton("Clear", Clear);
            CenterPanel pnl = new CenterPanel(clearButton);
            pnl.Controls.Add(new NotifierButton());
            pnl.Controls.Add(new FinalizeButton());
            pnl.Controls.Add(new LogComboBox());

            filterTextBox = new EasyTextBox();
            pnl.Controls.Add(new EasyLabel("filter:", ContentAlignment.MiddleRight));
            pnl.Controls.Add(filterTextBox);
            pnl.Tag = "SOUTH";
            Controls.Add(pnl);
        }

        delegate void SetTextDelegate(string txt);

        /// <summary>
        /// A message is appended when there is no filter, when it contains the filter, or when it
        /// contains "times" and the previous message contained the filter. For example, with filter
        /// "disk", after "disk full" a message "repeated 3 times" is also shown. The match is
        /// case-sensitive.
        /// </summary>
        private void SetText(string text)
        {
            if (Created && logTextBox != null && !string.IsNullOrEmpty(text))
            {
                string filter = filterTextBox.Text;
                if (string.IsNullOrEmpty(filter) || (text.IndexOf(filter) >= 0) || (lastMessage.IndexOf(filter) >= 0 && text.IndexOf("times") >= 0))
                {
                    logTextBox.AppendText(text);
                    logTextBox.Select();
                }

                // Bare "." messages do not replace lastMessage, so a "times" line after them is
                // still judged against the last real message.
                if (text != ".")
                {
                    lastMessage = text;
                }
            }
            else
            {
                System.Console.Out.WriteLine("logTextBox == null");
            }
        }

        /// <summary>
        /// The getter always returns "", so reading Text never gives the caption or the log
        /// contents.
        /// </summary>
        public override string Text
        {
            get { return ""; }
            set
            {
                if (Created)
                {
                    if (InvokeRequired)
                    {
                        // BeginInvoke queues the append and returns at once, so a worker thread
                        // that logs never waits for the UI. Queued messages are appended in
                        // posting order.
                        BeginInvoke(new SetTextDelegate(SetText), new object[] { value });
                    }
                    else
                    {
                        SetText(value);
                    }
                }
            }
        }

        private void Clear()
        {
            logTextBox.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Unregistering only when disposing == true keeps the finalizer from touching
                    // JLog. The IsDisposed check makes repeated Dispose calls leave the client
                    // alone.
                    Basic.Log.JLog.Client = null;	// used by JLog
                }
            }
            base.Dispose(disposing);
        }

        #region inner Buttons

        class NotifierButton : EasyButton
        {
            public NotifierButton()
                : base("Log Events")
            {
            }

            public override void Action(object sender, System.EventArgs e)
            {
                // The button's selected state is also the on/off value written to
                // Notifier.LogCallbacks.
                Selected = !Selected;
                Notifier.LogCallbacks = Selected;
            }
        }

        class FinalizeButton : EasyButton
        {
            public FinalizeButton()
                : base("Log Final")
            {
            }

            public override void Action(object sender, System.EventArgs e)
            {
                Selected = !Selected;
                if (Selected)
                {
                    // Only bit 8 changes. For example, starting from LogError (1), selecting gives
                    // 9 and deselecting gives 1 again. A later choice in LogComboBox assigns a
                    // whole value and replaces this bit.
                    Basic.Log.JLog.LogFlags |= LogFinalize;
                }
                else
                {
                    Basic.Log.JLog.LogFlags &= ~LogFinalize;
                }
            }
        }

        class LogComboBox : EasyComboBox
        {
            const string ALL = "All logging";
            const string NONE = "No logging";
            const string ERROR = "Error logging only";

            public LogComboBox()
            {
                Items.Add(ALL);
                Items.Add(NONE);
                Items.Add(ERROR);
                SelectedItem = ALL;
            }

            public override void Action(object sender, System.EventArgs e)
            {
                // The default branch covers "Error logging only" and also a null or any other
                // selection.
                switch (SelectedItem as string)
                {
                    case ALL:
                        Basic.Log.JLog.LogFlags = LogAll;
                        break;
                    case NONE:
                        Basic.Log.JLog.LogFlags = LogNone;
                        break;
                    default:
                        Basic.Log.JLog.LogFlags = LogError;
                        break;
                }
            }
        }

        #endregion
    }
}
