/*
 * A menu item that, when clicked, either starts a MethodInvoker asynchronously or passes the click
 * to an EventHandler given at construction.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    using System;
    using System.Windows.Forms;

    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

    /// <summary>
    /// </summary>
    public class EasyMenuItem : MenuItem
    {
        #region Construction and Initialization

        /// <summary>
        /// </summary>
        /// <param name="text"></param>
        public EasyMenuItem(string text)
        {
            this.Text = text;
            // Without an invoker, Action does nothing here, so this item reacts only to handlers
            // added later.
            this.Click += this.Action;
        }

        /// <summary>
        /// </summary>
        /// <param name="text"></param>
        /// <param name="anInvoker"></param>
        public EasyMenuItem(string text, MethodInvoker anInvoker)
        {
            this.Text = text;
            this.invoker = anInvoker;
            this.Click += this.Action;
        }

        /// <summary>
        /// </summary>
        /// <param name="handler"></param>
        public EasyMenuItem(EventHandler handler)
        {
            // The text comes from the handler's method name, so a handler bound to a method
            // SaveAll shows SaveAll.
            this.Text = handler.Method.Name;
            this.Click += handler;
        }

        /// <summary>
        /// </summary>
        /// <param name="text"></param>
        /// <param name="handler"></param>
        public EasyMenuItem(string text, EventHandler handler)
        {
            this.Text = text;
            // The handler constructors never set the invoker, so the click goes straight to the
            // handler.
            this.Click += handler;
        }

        #endregion Construction and Initialization

        #region Action
        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void Action(object sender, EventArgs e)
        {
            if (this.invoker != null)
            {
                // BeginInvoke on the delegate runs it on a thread-pool thread and returns at once.
                // The click does not wait for it, and any control access inside the invoker has to
                // be marshalled to the UI thread.
                this.invoker.BeginInvoke(null, null);
            }
        }
        #endregion Action

        #region Dispose

        /// <summary>
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // With the invoker dropped, a click after disposal has nothing to run.
            this.invoker = null;
            JLog.Finalize = (disposing ? "Dispose " : "Finalize ") + Utils.Id(this);
            base.Dispose(disposing);
        }
        #endregion Dispose

        #region Declarations

        private MethodInvoker invoker;

        #endregion Declarations
    }
}
