/*
 * A drop-down-list ComboBox in the button colors and a bold preferred font, with a scaled default
 * size. The constructors fill the items and select the first one. They then attach either Action,
 * which runs a stored MethodInvoker, or a given handler.
 */
using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;



namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    public class EasyComboBox : ComboBox, IPrint
    {
        private MethodInvoker invoker;

        protected override Size DefaultSize
        {
            get
            {
                return Resources.Scale(base.DefaultSize);
            }
        }

        public EasyComboBox()
        {
            this.InitComboBox();
            this.SelectedIndexChanged += this.Action;
        }

        public EasyComboBox(Object[] items)
        {
            // Items go in before InitComboBox so the first one can be selected. The handler is
            // attached afterwards, so that initial selection raises no callback.
            this.Items.AddRange(items);
            this.InitComboBox();
            this.SelectedIndexChanged += this.Action;
        }

        public EasyComboBox(Object[] items, MethodInvoker anInvoker)
        {
            this.Items.AddRange(items);
            this.InitComboBox();
            this.invoker = anInvoker;
            this.SelectedIndexChanged += this.Action;
        }

        public EasyComboBox(Object[] items, EventHandler handler)
        {
            this.Items.AddRange(items);
            this.InitComboBox();
            this.SelectedIndexChanged += handler;
        }

        #region Interface
        private void InitComboBox()
        {
            // The parameterless constructor has no items yet, so nothing is selected.
            if (this.Items != null && this.Items.Count > 0)
            {
                this.SelectedItem = this.Items[0];
            }
            // DropDownList lets the user pick only listed items, not type free text.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.BackColor = MIPColors.BUTTON_BACKGROUND;
            this.ForeColor = MIPColors.BUTTON_FOREGROUND;
            this.Font = FontFactory.Create(FontFactory.PreferredFontName, FontFactory.PreferredFontSize, FontStyle.Bold);
        }

        /// <summary>
        /// Runs the stored invoker through Control.Invoke; without one, a selection change does
        /// nothing.
        /// </summary>
        public virtual void Action(Object sender, EventArgs e)
        {
            if (this.invoker != null)
            {
                this.Invoke(this.invoker);
            }
        }

        public virtual void Print(RenderEventArgs ev, Color background)
        {
            this.InvokePaint(this, new PaintEventArgs(ev.Graphics, ev.ClipRectangle));
        }

        protected override void Dispose(Boolean disposing)
        {
            // Logs a dispose or a finalization with the object's id before the base cleanup.
            Log.JLog.Finalize = (disposing ? "Dispose " : "Finalize ") + Utils.Id(this);
            base.Dispose(disposing);
        }
        #endregion
    }
}
