namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// The direction of text.
/// </summary>
public enum TextDirection {

 /// <summary>
 /// Indicates horizontal text direction.
 /// </summary>
 Horizontal,

 /// <summary>
 /// Indicates vertical (top down) text direction.
 /// </summary>
 VerticalTopDown,

 /// <summary>
 /// Indicates vertical (bottom up) text direction.
 /// </summary>
 VerticalBottomUp
}

/// <summary>
/// Mix operation for image mixing.
/// </summary>
public enum MixOperation {

 /// <summary>
 /// Linear mixing.
 /// </summary>
 Linear = 0,

 /// <summary>
 /// Logarithmic mixing.
 /// </summary>
 Logarithmic = 1
}
}
