/*
 * Gives a black base window that shrinks itself through an elliptical clip before it closes, and a
 * dialog built on that window which turns a key/value map into an editable form. EasyDialog hosts
 * one EasyDialogPanel. The panel builds a label and an editor for each map entry, plus a header
 * with a title and help text, and a button row. On confirm the panel parses each editor back into
 * the type of the original value and writes the results into the same map instance. It then closes
 * a modal dialog, calls the subclass hook and passes the map to a callback. Cancel only sets the
 * Canceled flag and disposes the dialog, so the map stays as it was.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

    /// <summary>
    /// </summary>
    public class EasyForm : Form, IPrint
    {
        #region Construction And Initialization

        /// <summary>
        /// </summary>
        public EasyForm()
        {
            this.Font = FontFactory.PreferredFont;
            this.Cursor = Cursors.Default;
            this.BackColor = Color.Black;
            // Both handlers are virtual, so a subclass can replace the close animation or the
            // cleanup while the subscriptions made here stay in place.
            this.Closed += this.WindowClosed;
            this.Closing += this.WindowClosing;
        }
        #endregion Construction And Initialization

        #region Closing

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void WindowClosing(object sender, CancelEventArgs args)
        {
            // The window shape shrinks in about 25 steps (1, 0.96, ... down to near 0), with a
            // pause through Utils.Sleep(20) after each step. The whole animation runs on the UI
            // thread before the window goes away, and the close is never canceled here.
            for (float i = 1; i > 0; i -= 0.04f)
            {
                this.CreateRegion(i);
                Utils.Sleep(20);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void WindowClosed(object sender, EventArgs args)
        {
            // The owner is cleared before disposing, so the owner no longer lists this window as
            // owned. base.Dispose() is the public Form dispose, which reaches the Dispose(bool)
            // override below.
            this.Owner = null;
            base.Dispose();
        }

        private void CreateRegion(float amount)
        {
            GraphicsPath gp = new GraphicsPath();

            // Scaling by 1.5 makes the first ellipse enclose the whole client rectangle, corners
            // included. For a 400x300 client and amount 1 the ellipse is x=-100, y=-75, 600x450,
            // and the corner (400,300) lies inside it. As amount falls, the ellipse contracts
            // around the centre.
            amount *= 1.5f;

            gp.AddEllipse(new Rectangle(
                              this.ClientSize.Width / 2 - (int)((this.ClientSize.Width / 2) * amount),
                              this.ClientSize.Height / 2 - (int)((this.ClientSize.Height / 2) * amount),
                              (int)(this.ClientSize.Width * amount),
                              (int)(this.ClientSize.Height * amount)));

            // Once Region is set, the parts of the window outside the ellipse are neither drawn
            // nor hit-tested, which gives the shrinking outline.
            this.Region = new Region(gp);
        }

        /// <summary>
        /// This is the same centred shrink as CreateRegion, but with a rectangle and no 1.5
        /// scaling; amount 0.5 on a 400x300 client gives 100,75,200x150.
        /// </summary>
        private void CreateRegion1(float amount)
        {
            GraphicsPath gp = new GraphicsPath();

            gp.AddRectangle(
                              new Rectangle(
                              this.ClientSize.Width / 2 - (int)((this.ClientSize.Width / 2) * amount),
                              this.ClientSize.Height / 2 - (int)((this.ClientSize.Height / 2) * amount),
                              (int)(this.ClientSize.Width * amount),
                              (int)(this.ClientSize.Height * amount)));

            this.Region = new Region(gp);
        }

        /// <summary>
        /// The rectangle stays anchored to the top-right corner. Width and height scale by amount,
        /// and x starts at the width minus the scaled width; amount 0.5 on 400x300 gives
        /// 200,0,200x150.
        /// </summary>
        private void CreateRegion2(float amount)
        {
            GraphicsPath gp = new GraphicsPath();

            gp.AddRectangle(new Rectangle(
                              this.ClientSize.Width - (int)((this.ClientSize.Width) * amount),
                              0,
                              (int)(this.ClientSize.Width * amount),
                              (int)(this.ClientSize.Height * amount)));

            this.Region = new Region(gp);
        }

        /// <summary>
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // JLog.Finalize receives "Dispose " or "Finalize ", depending on which path reached
            // here, followed by Utils.Id(this); the normal Form disposal runs after that.
            JLog.Finalize = (disposing ? "Dispose " : "Finalize ") + Utils.Id(this);
            base.Dispose(disposing);
        }
        #endregion Dispose

        #region IPrint Members

        /// <summary>
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="background"></param>
        public virtual void Print(RenderEventArgs ev, Color background)
        {
            // When called during a print job we have to invoke our paint method ourselves.
            this.InvokePaint(this, new PaintEventArgs(ev.Graphics, ev.ClipRectangle));
        }
        #endregion IPrint Members
    }

    /// <summary>
    /// </summary>
    public class EasyDialog : EasyForm
    {
        #region Dialog Options

        /// <summary>
        /// </summary>
        public virtual bool Canceled
        {
            get { return this.isCanceled; }
            set { this.isCanceled = value; }
        }

        /// <summary>
        /// </summary>
        public virtual bool Confirmed
        {
            // Confirmed is only the negation of Canceled. It is true from construction on, even
            // while the dialog is still open, and turns false only after DoCancel or the Canceled
            // setter.
            get { return !this.Canceled; }
        }

        /// <summary>
        /// </summary>
        public virtual CallBack Invoker
        {
            // The callback is forwarded to the panel, which calls it with the updated map after
            // each confirm; setting it replaces the client given to the constructor.
            set { this.panel.Invoker = value; }
        }

        /// <summary>
        /// </summary>
        public virtual HashMap InputForm
        {
            // This is the map the panel edits. After a confirm it is still the same instance the
            // caller passed in, now holding the parsed values.
            get { return this.panel.InputForm; }
        }
        #endregion Dialog Options

        #region Construction and Initialization

        /// <summary>
        /// </summary>
        /// <param name="inputform"></param>
        /// <param name="modal"></param>
        /// <param name="client"></param>
        public EasyDialog(HashMap inputform, bool modal, CallBack client)
            : this(inputform, string.Empty, modal, null, client)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="inputform"></param>
        /// <param name="title"></param>
        /// <param name="modal"></param>
        /// <param name="client"></param>
        public EasyDialog(HashMap inputform, string title, bool modal, CallBack client)
            : this(inputform, title, modal, " Confirm ", null, client, null)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="inputform"></param>
        /// <param name="title"></param>
        /// <param name="modal"></param>
        /// <param name="client"></param>
        /// <param name="owner"></param>
        public EasyDialog(HashMap inputform, string title, bool modal, CallBack client, Form owner)
            : this(inputform, title, modal, " Confirm ", null, client, owner)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="inputform"></param>
        /// <param name="title"></param>
        /// <param name="modal"></param>
        /// <param name="confirmButtonText"></param>
        /// <param name="client"></param>
        public EasyDialog(HashMap inputform, string title, bool modal, string confirmButtonText, CallBack client)
            : this(inputform, title, modal, confirmButtonText, null, client, null)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="inputform"></param>
        /// <param name="title"></param>
        /// <param name="modal"></param>
        /// <param name="confirmButtonText"></param>
        /// <param name="helpText"></param>
        /// <param name="client"></param>
        /// <param name="owner"></param>
        public EasyDialog(HashMap inputform, string title, bool modal, string confirmButtonText, string helpText,
            CallBack client, Form owner)
        {
            // Owner may be null, as the shorter constructors pass it. With TopMost set and the
            // control box removed, the title bar offers no close button, which leaves the panel's
            // buttons as the way to end the dialog.
            this.Owner = owner;
            this.Text = title;
            this.TopMost = true;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ControlBox = false;
            this.Font = FontFactory.PreferredFont;
            this.SizeGripStyle = SizeGripStyle.Hide;
            // DoCancel is always passed as the cancel handler, so every EasyDialog shows a Cancel
            // button. The title goes only to the window caption, because this panel constructor
            // passes no title to the panel.
            this.panel = new EasyDialogPanel(inputform, confirmButtonText, helpText, this.DoCancel);
            this.panel.Tag = "CENTER";
            this.panel.Invoker = client;
            this.Controls.Add(this.panel);
            // The layout object is not kept; it is only constructed with the form. The client size
            // is then copied from the panel, whose size Init already computed.
            new BorderLayout(this, 2, 2);
            this.ClientSize = this.panel.ClientSize;

            // ShowDialog blocks until the dialog closes. With modal true, this constructor returns
            // only after confirm or cancel, so the caller can read Canceled and the map right
            // after new. With modal false it returns at once, and results arrive only through the
            // callback.
            if (modal)
            {
                this.ShowDialog();
            }
            else
            {
                this.Show();
            }
        }
        #endregion Construction and Initialization

        #region Dialog Actions

        /// <summary>
        /// Cancel leaves the map untouched and never calls the callback. It sets the flag and
        /// disposes the whole dialog, which also disposes the panel.
        /// </summary>
        private void DoCancel(object sender, EventArgs e)
        {
            this.Canceled = true;
            this.Dispose();
        }
        #endregion Dialog Actions

        #region Decoders

        /// <summary>
        /// </summary>
        /// <param name="nm"></param>
        /// <returns></returns>
        public static int DecodeInteger(string nm)
        {
            // Parsing for int and every smaller integer field type goes through Utils.ParseInt
            // here. Confirm catches the FormatException and OverflowException thrown while it
            // parses.
            return Utils.ParseInt(nm);
        }
        #endregion Decoders

        #region Dialog Panel

        /// <summary>
        /// </summary>
        public class EasyDialogPanel : BasicPanel
        {
            /// <summary>
            /// This callback receives the updated map at the end of each Confirm; when it is null,
            /// nothing is notified.
            /// </summary>
            private CallBack invoker;

            /// <summary>
            /// The button is kept so DoConfirm can tell the confirm button apart from any other
            /// sender.
            /// </summary>
            protected internal EasyButton confirmButton;

            /// <summary>
            /// When this is null, Init adds no Cancel button.
            /// </summary>
            private EventHandler cancelHandler;

            /// <summary>
            /// Init stores its arguments in these fields so that ReInitialize can rebuild the panel
            /// with the same settings.
            /// </summary>
            private string confirmText;

            private string helpText;

            private string title;

            /// <summary>
            /// This is the caller's map; Confirm writes into this same instance instead of
            /// replacing it.
            /// </summary>
            private HashMap inputForm;

            /// <summary>
            /// Maps each field label to the editor control built for it, so Confirm can read every
            /// value back by key.
            /// </summary>
            private HashMap inputFields;

            /// <summary>
            /// </summary>
            public virtual HashMap InputForm
            {
                get { return this.inputForm; }
            }

            /// <summary>
            /// </summary>
            public virtual CallBack Invoker
            {
                set { this.invoker = value; }
            }

            /// <summary>
            /// </summary>
            protected EasyDialogPanel()
                : base()
            {
            }

            /// <summary>
            /// </summary>
            /// <param name="inputform"></param>
            /// <param name="confirmButtonText"></param>
            public EasyDialogPanel(HashMap inputform, string confirmButtonText)
                : this(inputform, confirmButtonText, null, (string)null)
            {
            }

            /// <summary>
            /// </summary>
            /// <param name="inputform"></param>
            /// <param name="confirmButtonText"></param>
            /// <param name="aHelpText"></param>
            /// <param name="cancelHandler"></param>
            public EasyDialogPanel(HashMap inputform, string confirmButtonText, string aHelpText,
                EventHandler cancelHandler)
                : this(inputform, confirmButtonText, aHelpText, null, cancelHandler)
            {
            }

            /// <summary>
            /// </summary>
            /// <param name="inputform"></param>
            /// <param name="confirmButtonText"></param>
            /// <param name="aHelpText"></param>
            /// <param name="aTitle"></param>
            /// <param name="aCancelHandler"></param>
            public EasyDialogPanel(HashMap inputform, string confirmButtonText, string aHelpText, string aTitle,
                EventHandler aCancelHandler)
            {
                // The handler has to be stored before Init runs, because Init decides from it
                // whether to add a Cancel button.
                this.cancelHandler = aCancelHandler;
                this.Init(inputform, confirmButtonText, aHelpText, aTitle);
            }

            /// <summary>
            /// </summary>
            /// <param name="inputform"></param>
            /// <param name="confirmButtonText"></param>
            /// <param name="aHelpText"></param>
            /// <param name="aTitle"></param>
            public EasyDialogPanel(HashMap inputform, string confirmButtonText, string aHelpText, string aTitle)
            {
                // This overload sets no cancel handler, so no Cancel button is built. The
                // two-argument constructor reaches it through the (string)null cast, which picks
                // this overload over the one taking an EventHandler.
                this.Init(inputform, confirmButtonText, aHelpText, aTitle);
            }

            /// <summary>
            /// </summary>
            protected virtual void ReInitialize()
            {
                // Every child is rebuilt from the stored settings, so the editors now show the
                // values held in inputForm.
                this.Init(this.inputForm, this.confirmText, this.helpText, this.title);
                Control parent = this.Parent;

                if (parent != null)
                {
                    // Init ends with ResumeLayout(false), which skips the layout pass, so layout
                    // is forced here. The parent and its children are then invalidated and
                    // repainted synchronously.
                    this.PerformLayout();
                    parent.Invalidate(true);
                    parent.Refresh();
                }
            }

            /// <summary>
            /// </summary>
            /// <param name="aInputform"></param>
            /// <param name="confirmButtonText"></param>
            /// <param name="aHelpText"></param>
            /// <param name="aTitle"></param>
            protected internal virtual void Init(HashMap aInputform, string confirmButtonText, string aHelpText, string aTitle)
            {
                // Layout stays suspended while the children are rebuilt. Controls.Clear removes
                // the earlier children, which lets ReInitialize call Init again.
                this.SuspendLayout();
                this.Controls.Clear();
                this.BackColor = Color.LightGray;

                this.inputForm = aInputform;
                this.confirmText = confirmButtonText;
                this.helpText = aHelpText;
                this.title = aTitle;

                // A null map builds only the header and the button row.
                if (this.inputForm != null)
                {
                    Panel panel = new BasicUIPanel();
                    var n = this.inputForm.Count;
                    this.inputFields = new HashMap();

                    // The keys are copied into a list first so each gets a fixed index i. Its
                    // label goes to slot 2i of controls and its editor to slot 2i+1.
                    var keys = this.inputForm.Keys.GetEnumerator();
                    var list = new System.Collections.ArrayList(n);

                    while (keys.MoveNext())
                    {
                        list.Add(keys.Current);
                    }

                    Control[] controls = new Control[list.Count * 2];
                    for (var i = 0; i < list.Count; i++)
                    {
                        // Each label is the ToString of its key and also serves as the lookup key.
                        // Confirm later casts every key to string, so keys have to be strings.
                        string label = list[i].ToString();
                        object s = this.inputForm[label];
                        Label qLabel = new EasyLabel(label, ContentAlignment.MiddleLeft)
                        {
                            Font = FontFactory.PreferredBoldFont,
                            ForeColor = Color.Black,
                            BackColor = MIPColors.TREE_BACKGROUND
                        };
                        Control qText;

                        // The editor type follows the runtime type of the value: bool gives a
                        // check box, string[] a drop-down list, and anything else a text editor
                        // showing ToString. Values must therefore be non-null.
                        if (s is bool)
                        {
                            qText = new CheckBox();
                            ((CheckBox)qText).Checked = (bool)s;
                        }
                        else if (s is string[])
                        {
                            var items = (string[])s;
                            var m = items.Length;
                            ComboBox box = new EasyComboBox();
                            box.DropDownStyle = ComboBoxStyle.DropDownList;

                            for (var j = 0; j < m; j++)
                            {
                                box.Items.Add(items[j]);
                            }

                            // Index 0 is preselected, so the array needs at least one item.
                            // Confirm moves the chosen item to index 0, which makes the last
                            // choice the preselected one on the next build.
                            box.SelectedIndex = 0;
                            qText = box;
                            qText.ForeColor = Color.Beige;
                        }
                        else
                        {
                            var str = s.ToString();
                            // Text under 40 characters on a single line, such as "42" or a short
                            // name, gets a single-line box that accepts a dropped file path.
                            // Longer or multi-line text gets a rich text box without word wrap.
                            if(str.Length < 40 && StringUtils.LineCount(str) == 1)
                            {
                                qText = new EasyTextBox();
                                qText.AllowDrop = true;
                            }
                            else
                            {
                                qText = new EasyRichTextBox() {WordWrap = false};
                            }
                            qText.ForeColor = Color.Red;
                            qText.Text = str;
                        }
                        // Every editor, of whatever kind, ends up with this font, overriding the
                        // font set by the editor classes.
                        qText.Font = FontFactory.Create("Arial Unicode MS", FontFactory.PreferredFontSize, FontFactory.PreferredFontStyle);

                        // The editor is stored under the same label Confirm uses to read it back.
                        this.inputFields[label] = qText;
                        controls[i * 2] = qLabel;
                        controls[i * 2 + 1] = qText;
                    }

                    panel.Controls.AddRange(controls);

                    {
                        // The grid is built from n, and the panel is then sized to the layout's
                        // preferred size plus 4 pixels each way.
                        ILayoutManager layout = new GridLayout(panel, n, 2, 2, 2);
                        panel.ClientSize = layout.PreferredSize + new Size(4, 4);
                        panel.BackColor = MIPColors.PANEL_BACKGROUND;
                        
                        // Each entry adds two controls, so this branch is taken for any non-empty
                        // map; only an empty map skips the scrolling container.
                        if (panel.Controls.Count > 1)
                        {
                            panel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

                            // The scroller starts at the grid's size, and AutoScroll lets it show
                            // scroll bars when it is given less room.
                            ScrollableControl sc = new ScrollableControl();
                            sc.BackColor = MIPColors.PANEL_BACKGROUND;
                            sc.AutoScroll = true;
                            sc.ClientSize = panel.Size;
                            sc.Tag = "CENTER";
                            sc.Controls.Add(panel);

                            this.Controls.Add(sc);
                        }
                        else
                        {
                            panel.Tag = "CENTER";
                            this.Controls.Add(panel);
                        }
                    }
                }

                {
                    // In the header, the help text is tagged SOUTH and the title NORTH, inside a
                    // panel that is itself tagged NORTH in the dialog panel.
                    Panel panel = new BasicUIPanel();
                    ILayoutManager layout = new BorderLayout(panel);

                    if (this.helpText != null)
                    {
                        FormattedTextBox ftb = new FormattedTextBox(this.helpText, StringAlignment.Near);
                        var m = StringUtils.LineCount(this.helpText);
                        ftb.Tag = "SOUTH";
                        // The height is 16 per help line before scaling; three lines ask for
                        // 10x48, which Resources.Scale then adjusts.
                        ftb.Size = Resources.Scale(new Size(10, 16 * m));
                        ftb.BackColor = this.BackColor;
                        ftb.Wrap = true;
                        panel.Controls.Add(ftb);
                    }

                    if (aTitle != null)
                    {
                        FormattedTextBox tb = new FormattedTextBox(aTitle, StringAlignment.Center);
                        tb.Font = FontFactory.Create(FontFactory.PreferredFontName, FontFactory.GetPreferredFontSize(2), FontStyle.Bold);
                        tb.Shadow = true;
                        tb.Tag = "NORTH";
                        tb.ClientSize = Resources.Scale(new Size(10, 22));
                        tb.ForeColor = Color.DarkRed;
                        panel.Controls.Add(tb);
                    }

                    panel.Tag = "NORTH";
                    panel.Size = layout.PreferredSize;
                    this.Controls.Add(panel);
                }

                // CreateButtonPanel is virtual, so a subclass can supply its own container; the
                // buttons are added after it returns.
                Control buttons = this.CreateButtonPanel();
                
                // The confirm button is recreated on every Init and the field is updated with it,
                // so DoConfirm always compares against the current button.
                this.confirmButton = new EasyButton(
                    this.confirmText,
                    this.DoConfirm)
                {
                    Font = FontFactory.PreferredBoldFont
                };
                buttons.Controls.Add(this.confirmButton);

                if (this.cancelHandler != null)
                {
                    Button noButton = new EasyButton("Cancel", this.cancelHandler) { Font = FontFactory.PreferredBoldFont };
                    buttons.Controls.Add(noButton);
                }

                ILayoutManager flow = new FlowLayout(buttons);
                buttons.ClientSize = flow.PreferredSize;
                buttons.Tag = "SOUTH";
                this.Controls.Add(buttons);

                {
                    // A new BorderLayout is attached on every Init. The panel sizes itself to the
                    // layout's preferred size plus 4 only while it has no parent, so a hosted
                    // panel keeps the size its parent gave it.
                    BorderLayout layout = new BorderLayout(this);
                    if (this.Parent == null)
                    {
                        this.ClientSize = layout.PreferredSize + new Size(4, 4);
                    }

                    // Passing false defers the layout pass; ReInitialize and Confirm call
                    // PerformLayout afterwards when there is a parent.
                    this.ResumeLayout(false);
                }
            }

            /// <summary>
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            public virtual void DoConfirm(object sender, EventArgs e)
            {
                // The sender is cast to EasyButton, so this handler is meant only for EasyButton
                // events; clicks from any other EasyButton are ignored.
                var button = (EasyButton)sender;

                if (button == this.confirmButton)
                {
                    this.Confirm();
                }
            }

            /// <summary>
            /// </summary>
            /// <returns></returns>
            protected internal virtual Control CreateButtonPanel()
            {
                // This returns an empty panel with a flow layout. Init adds the buttons and
                // attaches its own FlowLayout to size the panel.
                var panel = new BasicPanel();
                new FlowLayout(panel);
                return panel;
            }

            /// <summary>
            /// </summary>
            protected virtual void HandleConfirm()
            {
            }

            /// <summary>
            /// </summary>
            public void Confirm()
            {
                // With a null map, confirm does nothing, not even call the callback.
                if (this.inputForm != null)
                {
                    // The key names are copied and edits go into a clone from DeepClone. A failed
                    // parse therefore keeps that field's old value, and the live map changes only
                    // in the copy-back after the loop.
                    var fieldNames = new System.Collections.ArrayList(this.inputForm.Keys);
                    var newform = (HashMap)this.inputForm.DeepClone();

                    foreach (string name in fieldNames)
                    {
                        var s = newform[name];
                        var field = (Control)this.inputFields[name];
                        // key keeps the raw text so the format hook can see what failed; it stays
                        // null for string, string[] and bool fields.
                        string key = null;

                        try
                        {
                            // Dispatch is on the type of the value in the map, not on the editor;
                            // any type not listed here keeps its old value.
                            if (s is int)
                            {
                                key = field.Text;
                                var value = DecodeInteger(key);
                                newform[name] = value;
                            }
                            else if (s is uint)
                            {
                                key = field.Text;
                                // The smaller integer types reuse DecodeInteger and narrow its int
                                // result with a cast.
                                var value = (uint)DecodeInteger(key);
                                newform[name] = value;
                            }
                            else if (s is short)
                            {
                                key = field.Text;
                                var value = (short)DecodeInteger(key);
                                newform[name] = value;
                            }
                            else if (s is ushort)
                            {
                                key = field.Text;
                                var value = (ushort)DecodeInteger(key);
                                newform[name] = value;
                            }
                            else if (s is sbyte)
                            {
                                key = field.Text;
                                var value = (sbyte)DecodeInteger(key);
                                newform[name] = value;
                            }
                            else if (s is byte)
                            {
                                key = field.Text;
                                var value = (byte)DecodeInteger(key);
                                newform[name] = value;
                            }
                            else if (s is long)
                            {
                                key = field.Text;
                                // long, ulong, double and float use the framework Parse with the
                                // current culture, so decimal and group separators are read
                                // according to that culture.
                                var value = long.Parse(key);
                                newform[name] = value;
                            }
                            else if (s is ulong)
                            {
                                key = field.Text;
                                var value = ulong.Parse(key);
                                newform[name] = value;
                            }
                            else if (s is double)
                            {
                                key = field.Text;
                                var value = double.Parse(key);
                                newform[name] = value;
                            }
                            else if (s is float)
                            {
                                key = field.Text;
                                var value = float.Parse(key);
                                newform[name] = value;
                            }
                            else if (s is string)
                            {
                                var value = field.Text;
                                newform[name] = value;                                
                                // The empty text is stored first, so HandleEmptyString finds it in
                                // the clone and may replace it.
                                if (value.Equals(""))
                                {
                                   this.HandleEmptyString(newform, name);
                                }
                            }
                            else if (s is string[])
                            {
                                // The chosen item moves to the front and the former first item
                                // takes its slot. For example, {A,B,C} with C chosen gives
                                // value[0]=C, then B, then C replaced by A, which yields {C,B,A}.
                                // Choosing A leaves {A,B,C} as it was.
                                var n = ((string[])s).Length;
                                var selection = (string)((ComboBox)field).SelectedItem;
                                var value = new string[n];
                                value[0] = selection;

                                for (var i = 1; i < n; i++)
                                {
                                    value[i] = ((string[])s)[i];

                                    if (value[i] == selection)
                                    {
                                        value[i] = ((string[])s)[0];
                                    }
                                }

                                newform[name] = value;
                            }
                            else if (s is bool)
                            {
                                bool value = ((CheckBox)field).Checked;
                                bool val = value;
                                newform[name] = val;
                            }
                        }
                        catch (OverflowException)
                        {
                            // Both overflow and bad format go to the same hook, with the clone,
                            // the field name and the raw text. By default nothing changes and the
                            // field keeps its previous value.
                            this.HandleFormatException(newform, name, key);
                        }
                        catch (FormatException)
                        {
                            this.HandleFormatException(newform, name, key);
                        }
                    }

                    // Clearing and refilling keeps the same map instance, so a caller holding the
                    // map passed to the constructor sees the new values. Any keys a hook removed
                    // from the clone disappear here too.
                    this.inputForm.Clear();

                    foreach (var key in newform.Keys)
                    {
                        this.inputForm[key] = newform[key];
                    }

                    // A modal EasyDialog is disposed before the hook and the callback run, which
                    // ends ShowDialog. Disposing the form also disposes this panel, so the rebuild
                    // below is skipped in that case.
                    if (this.FindForm() is EasyDialog && this.FindForm().Modal)
                    {
                        this.FindForm().Dispose();
                    }

                    // HandleConfirm runs before the callback, so a subclass can adjust inputForm
                    // first.
                    this.HandleConfirm();

                    if (this.invoker != null)
                    {
                        // The callback receives the live map, not the clone.
                        this.invoker(this.inputForm);
                    }

                    // A non-modal or hosted panel is rebuilt from the updated values. A chosen
                    // list item then shows as preselected, and the panel stays ready for another
                    // confirm.
                    if (!this.IsDisposed)
                    {
                        this.ReInitialize();

                        if (this.Parent != null)
                        {
                            this.PerformLayout();
                        }
                    }
                }
            }

            /// <summary>
            /// </summary>
            /// <param name="form"></param>
            /// <param name="key"></param>
            /// <param name="numberText"></param>
            protected virtual void HandleFormatException(HashMap form, string key, string numberText)
            {
            }

            /// <summary>
            /// </summary>
            /// <param name="form"></param>
            /// <param name="key"></param>
            protected virtual void HandleEmptyString(HashMap form, string key)
            {
            }
        }
        #endregion Dialog Panel

        #region Declarations

        /// <summary>
        /// </summary>
        /// <param name="result"></param>
        public delegate void CallBack(HashMap result);

        /// <summary>
        /// </summary>
        protected EasyDialogPanel panel;
        private bool isCanceled;
        #endregion Declarations
    }
}
