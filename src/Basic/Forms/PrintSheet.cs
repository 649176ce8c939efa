/*
 * PrintSheet builds a printable page from separately set parts: a parentless contents control in
 * the center, optional header and footer text boxes, and optional vertical disclaimer strips on
 * the left and right. A BorderLayout places each child by the region name stored in its Tag. Every
 * setter only stores its value and clears the composed flag. Compose rebuilds all children while
 * that flag is false. OnPaint refuses to draw until Compose has run, and a resize after a
 * successful Compose recomposes at the new size.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
using System;
using System.Drawing;
using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;


/// <summary>
/// Provides a convenient template for printable components such as images
/// or dialogs.
/// </summary>
public class PrintSheet : BasicControl
{
    /// <summary>
    /// The print paper is divided in three parts by the header, contents
    /// and footer. The BorderLayout automatically calculates the boundaries
    /// of each one of them.
    /// </summary>
    private Control contents;
    private string  header;
    private Font    headerFont;
    private string  footer;
    private Font    footerFont;
    /// <summary>
    /// Cleared by every setter and by OnResize; Compose returns at once while it is true, and
    /// OnPaint requires it to be true.
    /// </summary>
    private bool    composed;

    protected override Size DefaultSize
    {
        // Used by Compose only when Size is still empty at that moment.
        get { return new Size(827, 1169); }
    }

    /// <summary> Maintain it for backwards compatibility. </summary>
    public virtual Control Contents
    {
        set
        {
            // A Form or a control that already has a parent is rejected; null is accepted, and
            // Compose then leaves the sheet without children.
            if (value is Form)
                throw new ArgumentException("Cannot use a Form");
            if (value != null && value.Parent != null)
                throw new ArgumentException("The control must be parentless");
            contents = value;
            composed = false;
        }
    }

    public virtual string  Header
    {
        set
        {
            header = value;
            composed = false;
        }
    }

    public virtual string Footer
    {
        set
        {
            footer = value;
            composed = false;
        }
    }

    public Font HeaderFont
    {
        get
        {
            // Created on first read and cached; a bold pixel font of size 1.0 unless a font was
            // set earlier.
            if (headerFont == null)
                headerFont = FontFactory.CreatePixel(FontFactory.PreferredFontName, 1.0f, FontStyle.Bold);
            return headerFont;
        }
        set
        {
            headerFont = value;
            composed = false;
        }
    }

    public Font FooterFont
    {
        get
        {
            if (footerFont == null)
                footerFont = FontFactory.CreatePixel(FontFactory.PreferredFontName, 1.0f, FontStyle.Bold);
            return footerFont;
        }
        set
        {
            footerFont = value;
            composed = false;
        }
    }

    private bool showDisclaimerAndCopyright = true;
    public bool ShowDisclaimerAndCopyright { get { return showDisclaimerAndCopyright; } set { showDisclaimerAndCopyright = value; } }

    /// <summary>
    /// Constructs a PrintSheet panel.
    /// </summary>
    public PrintSheet()
    {
        BackColor = MIPColors.PAPER_BACKGROUND;
        // Double buffering is turned off for this control.
        SetStyle(ControlStyles.DoubleBuffer, false);
        SetStyle(ControlStyles.ResizeRedraw, true);
        // avoid default painting of borders
        SetStyle(ControlStyles.ContainerControl, true);
        SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        SetStyle(ControlStyles.UserPaint, true);
    }

    private Control CreateHeaderPanel()
    {
        FormattedTextBox text = null;

        if (header != null)
        {
            int lines = StringUtils.LineCount(header);
            text = new FormattedTextBox(header, StringAlignment.Center);
            text.Shadow = true;
            text.Font = HeaderFont;
            // Height is one thirty-second of the client height per text line, using integer
            // division: a 1169 pixel high sheet gives 1169 / 32 = 36, so a two-line header is 72
            // pixels high.
            text.Size = new Size(ClientSize.Width, (ClientSize.Height / 32) * lines);
            text.ForeColor = Color.Black;
        }
        return text;
    }

    private Control CreateFooterPanel()
    {
        FormattedTextBox text = null;

       if (footer != null)
        {
            int lines = StringUtils.LineCount(footer);
            text = new FormattedTextBox(footer, StringAlignment.Center);
            text.Shadow = true;
            text.Font = FooterFont;
            text.ForeColor = Color.Black;
            text.Size = new Size(ClientSize.Width, (ClientSize.Height / 32) * lines);
        }
        return text;
    }

    protected override void OnResize(EventArgs e)
    {
        // The flag is cleared before the base resize so that Compose really rebuilds; a sheet that
        // was never composed stays uncomposed after a resize.
        bool wasComposed = composed;
        composed = false;
        base.OnResize(e);
        if (wasComposed)
            Compose();
    }

    public virtual void Compose()
    {
        if (composed) return;
        // A previous Compose made contents a child of this sheet, so it is removed from its parent
        // before the existing children are disposed and can be added again below.
        if (contents != null && contents.Parent != null)
            contents.Parent.Controls.Remove(contents);
        FormUtil.DisposeChildControls(this);

        // Compose the printable sheet if contents is set
        if (contents != null)
        {
            // ----- Layout the item components
            if (Size.IsEmpty)
                Size = this.DefaultSize;

            // The layout reads the Tag strings CENTER, NORTH, SOUTH, WEST and EAST assigned below.
            BorderLayout layout = new BorderLayout(this);

            // This replaces any Tag the caller had set on the contents control.
            contents.Tag = "CENTER";
            Controls.Add(contents);

            if (header != null)
            {
                Control text = CreateHeaderPanel();
                if (text != null)
                {
                    text.Tag = "NORTH";
                    Controls.Add(text);
                }
            }

            if (footer != null)
            {
                Control control = CreateFooterPanel();
                if (control != null)
                {
                    control.Tag = "SOUTH";
                    Controls.Add(control);
                }
            }

            if (ShowDisclaimerAndCopyright)
            {
                // On the left and right hand side
                int width = (int)(ClientSize.Width * 0.02);
                // Each side strip is 2 percent of the client width, truncated: 827 pixels gives
                // 16, and the font size is 16 * 0.7 = 11.2.
                Font copyrightFont = FontFactory.CreatePixel(FontFactory.PreferredFontName, width*0.7f, FontStyle.Regular);

                // The same text is used on both sides; the left strip reads bottom-up and the
                // right strip top-down.
                string disclaimerLeft = "Only for demonstration purpose.  " + VersionInfo.CopyRight;
                FormattedTextBox copyrightLeft = new FormattedTextBox(disclaimerLeft, StringAlignment.Center);
                copyrightLeft.TextDirection = TextDirection.VerticalBottomUp;
                copyrightLeft.Shadow = true;
                copyrightLeft.Font = copyrightFont;
                copyrightLeft.Size = new Size(width, ClientSize.Height);
                copyrightLeft.ForeColor = Color.Blue;
                copyrightLeft.Tag = "WEST";
                Controls.Add(copyrightLeft);

                FormattedTextBox copyrightRight = new FormattedTextBox(disclaimerLeft, StringAlignment.Center);
                copyrightRight.Shadow = true;
                copyrightRight.TextDirection = TextDirection.VerticalTopDown;
                copyrightRight.Font = copyrightFont;
                copyrightRight.Size = new Size(width, ClientSize.Height);
                copyrightRight.ForeColor = Color.Blue;
                copyrightRight.Tag = "EAST";
                Controls.Add(copyrightRight);
            }
            
            // The order is of utmost importance. This is required so that the
            // handle creation occurs after the children objects have been
            // instantiated
            CreateControl();
        }

        // Set even when contents is null, so OnPaint then draws an empty sheet instead of
        // throwing.
        composed = true;
    }

    protected override void OnPaint(PaintEventArgs ev)
    {
        // Painting before the first Compose, or after a setter has cleared the flag, throws.
        if (!this.composed) throw new InvalidOperationException("sheet is not composed");
        base.OnPaint(ev);
    }
}
}
