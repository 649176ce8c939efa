namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// Abstrct base class for cuts.
    /// </summary>
    /// <remarks>
    /// Concrete classes for Cuts descend from this abstract base class.  Examples of cuts
    /// are clipping planes, CutSets, etc.
    /// </remarks>
    public abstract class Cut
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Only to be used by derived classes.
        /// </summary>
        protected Cut()
        {
        }
        #endregion
    }
}
