/*
 * A Button in the application button colors and a bold preferred font, with a default size scaled
 * by Resources.Scale. A click either runs a stored MethodInvoker through Action or calls a
 * caller's EventHandler. Selected switches between the normal and selected colors, and disposal is
 * logged.
 */
using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    public class EasyButton : Button, IPrint
    {
        #region Construction
        private MethodInvoker invoker;

        /// <summary>
        /// The click goes to Action, which does nothing here because no invoker is set, unless a
        /// subclass overrides Action.
        /// </summary>
        public EasyButton(String text)
        {
            this.Text = text;
            this.InitButton();
            this.Click += this.Action;
        }

        public EasyButton(String text, MethodInvoker anInvoker)
        {
            this.Text = text;
            this.InitButton();
            this.invoker = anInvoker;
            this.Click += this.Action;
        }

        /// <summary>
        /// The button's caption is the handler's method name.
        /// </summary>
        public EasyButton(EventHandler handler)
        {
            this.Text = handler.Method.Name;
            this.InitButton();
            this.Click += handler;
        }

        public EasyButton(String text, EventHandler handler)
        {
            this.Text = text;
            this.InitButton();
            this.Click += handler;
        }

        private void InitButton()
        {
            this.BackColor = MIPColors.BUTTON_BACKGROUND;
            this.ForeColor = MIPColors.BUTTON_FOREGROUND;
            this.FlatStyle = FlatStyle.Standard;
            this.Font = FontFactory.Create(FontFactory.PreferredFontName, FontFactory.PreferredFontSize, FontStyle.Bold);
        }

        /// <summary>
        /// Runs the invoker through Control.Invoke on the button's thread; a null invoker leaves
        /// the click without effect.
        /// </summary>
        public virtual void Action(Object sender, EventArgs e)
        {
            if (this.invoker != null)
            {
                this.Invoke(this.invoker);
            }
        }

        protected override Size DefaultSize
        {
            get
            {
                return Resources.Scale(base.DefaultSize);
            }
        }
        #endregion

        #region Interface
        public virtual void Print(RenderEventArgs ev, Color background)
        {
            this.InvokePaint(this, new PaintEventArgs(ev.Graphics, ev.ClipRectangle));
        }
        #endregion

        #region Overrides
        protected override void Dispose(Boolean disposing)
        {
            // Logs whether this is an explicit dispose or a finalization, together with the
            // object's id.
            Log.JLog.Finalize = (disposing ? "Dispose " : "Finalize ") + Utils.Id(this);
            base.Dispose(disposing);
        }
        #endregion

        #region Selected
        private Boolean selected;

        public Boolean Selected
        {
            get
            {
                return this.selected;
            }
            set
            {
                // Colors are reassigned only when the state actually changes.
                if (this.selected != value)
                {
                    this.selected = value;
                    if (this.selected)
                    {
                        this.BackColor = MIPColors.BUTTON_SELECTED_BACKGROUND;
                        this.ForeColor = MIPColors.BUTTON_SELECTED_FOREGROUND;
                    }
                    else
                    {
                        this.BackColor = MIPColors.BUTTON_BACKGROUND;
                        this.ForeColor = MIPColors.BUTTON_FOREGROUND;
                    }
                }
            }
        }
        #endregion
    }
}
