/*
 * A single-line text box with the preferred regular font, a scaled default size and print support.
 * It also accepts one dropped file and shows the file's path as its text. Drag-enter always offers
 * a copy, and the drop keeps the path only when exactly one file arrives.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

    /// <summary>
    /// </summary>
    public class EasyTextBox : TextBox, IPrint
    {
        #region Construction and Initialization

        /// <summary>
        /// </summary>
        public EasyTextBox()
            : base()
        {
            this.InitTextBox();
        }

        /// <summary>
        /// </summary>
        /// <param name="text"></param>
        public EasyTextBox(string text)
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
            // scaled size.
            get { return Resources.Scale(base.DefaultSize); }
        }

        #region IPrint Members

        /// <summary>
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="background"></param>
        public virtual void Print(RenderEventArgs ev, Color background)
        {
            // Printing reuses the normal paint path with the render event's graphics and clip
            // rectangle.
            this.InvokePaint(this, new PaintEventArgs(ev.Graphics, ev.ClipRectangle));
        }
        #endregion IPrint Members

        #region Drag and Drop

        /// <summary>
        /// </summary>
        /// <param name="args"></param>
        protected override void OnDragEnter(DragEventArgs args)
        {
            // Copy is offered for any dragged data; the drop handler decides whether any of it is
            // used.
            args.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// </summary>
        /// <param name="args"></param>
        protected override void OnDragDrop(DragEventArgs args)
        {
            // Only drops that allow copying are handled, and only file lists holding exactly one
            // path. Two files or plain text leave the box unchanged.
            if ((args.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                var files = args.Data.GetData(DataFormats.FileDrop) as Array;

                if (files !=null && files.Length == 1 && files.GetValue(0) is string)
                {
                    // The existing text is replaced by the full path of the dropped file.
                    this.Text = ((string[])files)[0];
                }
            }
        }
        #endregion Drag and Drop

        #region Dispose

        /// <summary>
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // JLog.Finalize receives "Dispose " or "Finalize " with Utils.Id(this) before the base
            // TextBox disposal.
            JLog.Finalize = (disposing ? "Dispose " : "Finalize ") + Utils.Id(this);
            base.Dispose(disposing);
        }
        #endregion Dispose
    }
}
