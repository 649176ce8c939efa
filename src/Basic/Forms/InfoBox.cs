/*
 * A form that shows text in a single RichTextBox laid out through a BorderLayout. The constructor
 * builds the text box, sets the title and text, shows the form at once without blocking and keeps
 * it on top; Info replaces the text, and Append adds to it.
 */
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    /// <summary>
    /// Small Information-Box deputy for <see cref="System.Windows.Forms.MessageBox"/>.
    /// </summary>
    public class InfoBox : EasyForm
    {
        private RichTextBox textBox;

        public string Info
        {
            set
            {
                this.textBox.Text = value;
            }
        }

        protected override Size DefaultSize
        {
            get
            {
                // Base size 420 × 240, passed through Resources.Scale.
                return Resources.Scale(new Size(420, 240));
            }        
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoBox"/> class.
        /// </summary>    
        /// <param name="info">The info.</param>
        /// <param name="title">The title.</param>
        public InfoBox(string info, string title)
        {
            // InitControl must run first because the Info setter writes to the text box, which is
            // null until then.
            InitControl();
            this.Text = title;
            Info = info;
            // Show returns immediately; TopMost is applied after the form is already visible.
            Show();
            this.TopMost = true;
        }

        public void Append(string text)
        {
            this.textBox.AppendText(text);
        }

        private void InitControl()
        {
            this.Font = FontFactory.PreferredFont;
            // The layout is constructed with the form as its container and is not kept in a field.
            new BorderLayout(this, 2, 2);
            
            this.textBox = new RichTextBox();
            this.textBox.Tag = "CENTER";
            this.textBox.Multiline = true;
            // With word wrap off and both scroll bars on, long lines scroll horizontally instead
            // of wrapping.
            this.textBox.WordWrap = false;
            this.textBox.MaxLength = 32000;
            this.textBox.SelectionAlignment = HorizontalAlignment.Left;
            this.textBox.ScrollBars = RichTextBoxScrollBars.Both;                    
            Controls.Add(this.textBox);
        }
    }
}
