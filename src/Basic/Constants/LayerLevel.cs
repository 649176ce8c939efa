namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// Struct defines layer positions within a display area.
/// </summary>
/// <remarks>
/// The higher the layer the higher the draw-position it has in the layering. E.g., a
/// ViewArea layer may be higher than an ImageModel layer, and a Layer higher than a
/// LayerControl.
/// </remarks>
public struct LayerLevel {

 /// <summary>
 /// Bottom layer.
 /// </summary>
 public const int BOTTOM = 0;

 /// <summary>
 /// Bitmap layer.
 /// </summary>
 public const int BITMAP = 100;

 /// <summary>
 /// Default layer.
 /// </summary>
 public const int DEFAULT = 200;

 /// <summary>
 /// Top Most layer.
 /// </summary>
 public const int TOP = 32766;

 /// <summary>
 /// Drag Layer. Dragging Images ALWAYS happens in the DRAG layer, to see the end result
 /// before the actual drag has finished. As Control.
 /// </summary>
 public const int DRAG = 32767;
}
}
