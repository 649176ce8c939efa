namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// Enumeration of shape for dot.
/// </summary>
public enum Marker {

 /// <summary>
 /// No Marker.
 /// </summary>
 None = 0,

 /// <summary>
 /// Triangle.
 /// </summary>
 Triangle = 1,

 /// <summary>
 /// Line End.
 /// </summary>
 LineEnd = 2,

 /// <summary>
 /// Arrow.
 /// </summary>
 Arrow = 3,

 /// <summary>
 /// Dot.
 /// </summary>
 Dot = 4,

 /// <summary>
 /// Cross.
 /// </summary>
 Cross = 5,

 /// <summary>
 /// Closed Cross.
 /// </summary>
 ClosedCross = 6,

 /// <summary>
 /// Diamond.
 /// </summary>
 Diamond = 7,

 /// <summary>
 /// Ring.
 /// </summary>
 Ring = 8,

 /// <summary>
 /// Box.
 /// </summary>
 Box = 9,

 /// <summary>
 /// Square.
 /// </summary>
 Square = 10
}
}
