namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
    /// <summary>
    /// Defines a timer that can be used to play image/frame sequences
    /// Allows the caller to start and stop play. Allows
    /// the caller to control the rate of play by setting the
    /// playing rate in frames per second (fps).
    /// </summary>
    public interface ICineTimer
    {
        /// <summary>
        /// Play rate in frames per second; float allows fractional rates.
        /// </summary>
        float FramesPerSecond { get; set; }
        /// <summary>
        /// Skip is a flag that can be switched while the timer is in use.
        /// </summary>
        bool Skip { get; set; }
        void Start();
        void Stop();
    }
}
