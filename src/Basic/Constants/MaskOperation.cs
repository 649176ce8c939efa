namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// Mask operation.
/// </summary>
public enum MaskOperation {

 /// <summary>
 /// No mask operation.
 /// </summary>
 None = 0,

 /// <summary>
 /// Average mask operation.
 /// </summary>
 Average = 1
}
}
