/*
 * Draws an analog clock face onto a control's render event, with numbered hour markers, three
 * hands and the time as text, sized and placed as fractions of that control. A one-second
 * System.Timers.Timer refreshes the cached time and raises Tick, which a host can use to request a
 * repaint; Draw then reads that cached time to place each hand. Write-only color properties
 * replace the pens and brushes that Draw uses, and Dispose stops the timer and drops Tick
 * subscribers.
 */
#region Organization using directives

using System;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
#region Clock

public class Clock : IDisposable
{
    private Pen hourPen;
    private Pen minutePen;
    private Pen secondsPen;
    private Brush foreBrush;
    private Brush backBrush;

    // relative to radius
    private const double TickLocation = 0.9;
    private const double SecondLength = 0.85;
    private const double MinuteLength = 0.8;
    private const double HourLength = 0.6;

    private readonly System.Timers.Timer timer;

    public event EventHandler Tick;

    private Control Target { get; set; }

    /// <summary>
    /// Center and Radius are fractions of the target's size: Center scales width and height
    /// separately, and Radius scales the smaller side.
    /// </summary>
    private PointF Center { get; set; }

    private float Radius { get; set; }

    public Rectangle Bounds
    {
        get
        {
            // Example: a 200x100 control with Radius 0.4 and Center (0.5, 0.5) gives d = 40, p =
            // (100, 50) and bounds (60, 10, 80, 80).
            int d = (int)(Math.Min(Target.Width, Target.Height) * Radius);
            Point p = new Point((int)(Target.Width * Center.X), (int)(Target.Height * Center.Y));
            return new Rectangle(p.X - d, p.Y - d, d * 2, d * 2);
        }
    }

    public Color BackColor
    {
        set
        {
            backBrush = new SolidBrush(value);
        }
    }

    public Color ForeColor
    {
        set
        {
            minutePen = new Pen(value);
            hourPen = new Pen(value);
            // The seconds pen stays red whatever color is given; pen widths are reset from the
            // radius on every Draw.
            secondsPen = new Pen(Color.Red);
            foreBrush = new SolidBrush(value);
        }
    }

    public Clock(Control target, float radius, PointF center)
    {
        Target = target;
        Radius = radius;
        Center = center;
        ForeColor = Color.LightGreen;
        // No SynchronizingObject is set, so Elapsed, and therefore Tick, run on a thread-pool
        // thread rather than the control's UI thread.
        timer = new System.Timers.Timer(1000.0);
        timer.Elapsed += new ElapsedEventHandler(HandleSeconds);
        timer.Start();
    }

    public void Draw(RenderEventArgs ev)
    {
        Rectangle bounds = Bounds;

        if (!ev.ClipRectangle.IntersectsWith(bounds))
        {
            return;
        }

        int radius = bounds.Width / 2;
        Point center = new Point(bounds.X + radius, bounds.Y + radius);

        minutePen.Width = radius / 50.0f;
        hourPen.Width = radius / 30.0f;
        secondsPen.Width = radius / 100.0f;

        // The back brush stays null until BackColor is set, so by default the face is left
        // unfilled.
        if (backBrush != null)
        {
            GraphicsUtil.FillCircle(ev, backBrush, center.X, center.Y, radius * 2);
        }

        GraphicsUtil.FillCircle(ev, foreBrush, center.X, center.Y, hourPen.Width * 2);

        float fontSize = radius / 10.0f;
        Font font = FontFactory.CreatePixel(FontFactory.PreferredFontName, fontSize, FontStyle.Bold);

        // draw hour markers at 30 degree increments

        for (int i = 0; i < 12; i++)
        {
            string s = System.Convert.ToString(12 - i);
            // Angles run counterclockwise from 3 o'clock: i = 0 gives 90 for "12" at the top, and
            // i = 3 gives 180 for "9" on the left.
            double D = (i * 30 + 90) % 360;
            Point p = GetEndPoint(D, radius * TickLocation, center);
            GraphicsUtil.DrawString(ev, foreBrush, font, ContentAlignment.MiddleCenter, s, p.X, p.Y, Color.Black);
        }

        // draw the current time in the center

        GraphicsUtil.DrawString(
            ev, foreBrush, font, ContentAlignment.MiddleCenter, currentTime.ToLongTimeString(), center.X, center.Y + radius * 0.65f, Color.Black);

        // draw the hour hand

        Point p2 = GetEndPoint(HourDegrees, radius * HourLength, center);
        GraphicsUtil.DrawLine(ev, hourPen, center.X, center.Y, p2.X, p2.Y);

        // draw the minute hand

        p2 = GetEndPoint(MinuteDegrees, radius * MinuteLength, center);
        GraphicsUtil.DrawLine(ev, minutePen, center.X, center.Y, p2.X, p2.Y);

        // draw the seconds hand plus a tail

        double D2 = SecondDegrees;
        p2 = GetEndPoint(D2, radius * SecondLength, center);
        // The tail points the opposite way at one eighth of the hand's length, and a single line
        // joins tip and tail through the center.
        Point p3 = GetEndPoint(D2 + 180, radius * SecondLength / 8, center);
        GraphicsUtil.DrawLine(ev, secondsPen, p2.X, p2.Y, p3.X, p3.Y);
    }

    private static Point GetEndPoint(double Degrees, double radius, Point center)
    {
        double theta = Degrees * Math.PI / 180.0;
        // Screen y grows downward, so the sine is subtracted to keep 90 degrees pointing up.
        return new Point((int)(center.X + radius * Math.Cos(theta)), (int)(center.Y - radius * Math.Sin(theta)));
    }

    private float HourDegrees
    {
        get
        {
            // Each hour is 30 degrees clockwise from the top; at 15:30 this gives 90 - 15.5 * 30 =
            // -375, the same direction as halfway between 3 and 4.
            return 90f - (currentTime.Hour + currentTime.Minute / 60f) / 3f * 90f;
        }
    }

    private float MinuteDegrees
    {
        get
        {
            return 90f - (currentTime.Minute / 15f) * 90f;
        }
    }

    private float SecondDegrees
    {
        get
        {
            return 90f - (currentTime.Second / 15f) * 90f;
        }
    }

    private DateTime currentTime = DateTime.Now;

    private void HandleSeconds(object sender, ElapsedEventArgs e)
    {
        currentTime = DateTime.Now;

        if (Tick != null)
        {
            Tick(this, e);
        }
    }

    public void Dispose()
    {
        timer.Dispose();
        Tick = null;
    }
}

#endregion
}
