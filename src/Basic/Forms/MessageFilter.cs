namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
using System.Windows.Forms;

/// <summary>
/// Throttles mouse move messages depending on the number of paint
/// messages observed between them.
/// </summary>
public class MessageFilter : IMessageFilter
{
    enum Ids
    {
         WM_PAINT           = 0x00F
        ,WM_TIMER           = 0x113

        ,WM_MOUSEMOVE       = 0x200    
        ,WM_LEFTMOUSEDOWN   = 0x201    
        ,WM_LEFTMOUSEUP     = 0x202    
        ,WM_LEFTMOUSEDBL    = 0x203    
        ,WM_MOUSEHOVER      = 0x2A1    
    }

    /// <summary>
    /// One stopwatch per filter instance measures the time since the last mouse move that was let
    /// through.
    /// </summary>
    private readonly StopWatch  eventStopWatch = new StopWatch();
    static int                  minEventsPerSecond = 5;
    static int                  maxEventsPerSecond = 25;
    /// <summary>
    /// The current rate starts at the maximum and is lowered as paint load rises.
    /// </summary>
    static int                  eventsPerSecond = maxEventsPerSecond;
    static int                  paintCount = 0;
    static int                  averagePaintsPerMove = 0;
    static bool                 enabled      = true;
    static IMessageFilter       filter       = null;
    

    /// <summary> Indicates if filtering is enabled. </summary>
    public static bool Enabled
    {
        get { return enabled; }
        set
        {
            enabled = value;
            // Disabling also removes an installed filter at once, and Activate does nothing while
            // disabled.
            if (!enabled) DeActivate();
        }
    }

    /// <summary> Indicates the maximum event per seconds. </summary>
    public static int MaxEventsPerSecond
    {
        get { return maxEventsPerSecond; }
        set
        {
            maxEventsPerSecond = value;
            eventsPerSecond = maxEventsPerSecond;
        }
    }

    /// <summary> Indicates the minimum event per second. </summary>
    public static int MinEventsPerSecond
    {
        get { return minEventsPerSecond; }
        set { minEventsPerSecond = value; }
    }

    /// <summary> Activates the message filter. </summary>
    public static void Activate()
    {
        // The lock keeps concurrent Activate and DeActivate calls from installing the filter
        // twice.
        lock (typeof (MessageFilter))
        {
            if (Enabled && filter == null)
            {
                filter = new MessageFilter();
                System.Windows.Forms.Application.AddMessageFilter(filter);
            }
        }
    }

    /// <summary> Deactivates the message filter. </summary>
    public static void DeActivate()
    {
        lock (typeof (MessageFilter))
        {
            if (filter != null)
            {
                System.Windows.Forms.Application.RemoveMessageFilter(filter);
                filter = null;
            }
        }
    }

    /// <summary> Indicates if filtering is active. </summary>
    public static bool IsActive()
    {
        return filter != null;
    }

    /// <summary> Constructor </summary>
    private MessageFilter()
    {}

    #region IMessageFilter

    /// <summary>
    /// Caution !
    /// This class has an impact on the responsiveness of the image.
    /// </summary>
    /// <param name="m"></param>
    /// <returns>If true, the message is filtered</returns>
    public bool PreFilterMessage(ref Message m)
    {
        // A MaxEventsPerSecond of zero or less turns throttling off without removing the filter.
        if (MaxEventsPerSecond > 0)
        {
            if (m.Msg == (int)Ids.WM_MOUSEMOVE)
            {
                UpdateEventsPerSecond();
                // A move that arrives sooner than 1000/eventsPerSecond ms after the last accepted
                // one is dropped. At 25 per second that interval is 40 ms.
                if (eventStopWatch.Elapsed < 1000.0f/eventsPerSecond)
                {
                    return true;
                }
                // The stopwatch restarts only for moves that pass, so the interval is measured
                // from the last delivered move.
                eventStopWatch.Start();
            }
            else if (m.Msg == (int)Ids.WM_PAINT)
            {
                // Paints are counted between moves to measure how busy rendering is.
                paintCount++;
            }
        }
        return false;
    }

    /// <summary> Update </summary>
    private static void UpdateEventsPerSecond()
    {
        // A running average that halves the weight of older samples. For example, with a previous
        // average of 4 and 2 new paints, the result is 3, using integer division.
        averagePaintsPerMove = (averagePaintsPerMove + paintCount)/2;
        // Each averaged paint costs 4 events per second, and the result is clamped to the range
        // [Min, Max]. With Max 25 and an average of 3, the rate is 13 per second. An average of 5
        // or more hits the minimum of 5.
        eventsPerSecond = Utils.Bound(MinEventsPerSecond, MaxEventsPerSecond - (averagePaintsPerMove*4), MaxEventsPerSecond);
        paintCount = 0;
    }
    #endregion
}
}
