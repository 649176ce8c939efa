namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// Orthogonal scaling behavior enumeration. Indicates what to do with uneven scaling.
/// </summary>
public enum ScalePosition {

 /// <summary>
 /// Origin.
 /// </summary>
 Origin,

 /// <summary>
 /// Minimum.
 /// </summary>
 Minimum,

 /// <summary>
 /// Maximum.
 /// </summary>
 Maximum
}
}
