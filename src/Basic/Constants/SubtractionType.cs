namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// Subtraction type.
/// </summary>
public enum SubtractionType {

 /// <summary>
 /// Normal subtraction.
 /// </summary>
 Normal = 0,

 /// <summary>
 /// Run subtraction.
 /// </summary>
 Run = 1
}
}
