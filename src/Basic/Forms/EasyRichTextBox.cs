/*
 * A rich text box with the preferred regular font, automatic sizing and a scaled default size. It
 * paints itself into a print graphics and records its disposal.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    using System.Drawing;
    using System.Windows.Forms;

    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

    /// <summary>
    /// </summary>
    public class EasyRichTextBox : RichTextBox, IPrint
    {
        #region Construction and Initialization

        /// <summary>
        /// </summary>
        public EasyRichTextBox()
        {
            this.InitTextBox();
        }

        /// <summary>
        /// </summary>
        /// <param name="text"></param>
        public EasyRichTextBox(string text)
        {
            this.InitTextBox();
            this.Text = text;
        }

        private void InitTextBox()
        {
            this.AutoSize = true;
            this.Font = FontFactory.Create(FontFactory.PreferredFontName, FontFactory.PreferredFontSize,
                FontStyle.Regular);
        }
        #endregion Construction and Initialization

        /// <summary>
        /// </summary>
        protected override Size DefaultSize
        {
            // The base default size passes through Resources.Scale, so a new box starts at the
            // scaled size rather than the raw one.
            get { return Resources.Scale(base.DefaultSize); }
        }

        #region IPrint Members

        /// <summary>
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="background"></param>
        public virtual void Print(RenderEventArgs ev, Color background)
        {
            // Printing reuses the normal paint path, drawing into the render event's graphics and
            // clip rectangle.
            this.InvokePaint(this, new PaintEventArgs(ev.Graphics, ev.ClipRectangle));
        }
        #endregion IPrint Members

        #region Dispose

        /// <summary>
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // JLog.Finalize receives "Dispose " or "Finalize " with Utils.Id(this) before the base
            // disposal.
            JLog.Finalize = (disposing ? "Dispose " : "Finalize ") + Utils.Id(this);
            base.Dispose(disposing);
        }
        #endregion Dispose
    }
}
