namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// Quality specifications for various viewing devices, to correct image quality behaviour
/// as dependent on time and processing capabilities and processing power.
/// </summary>
public enum Quality {

 /// <summary>
 /// Low quality.
 /// </summary>
 Low,

 /// <summary>
 /// Progressive quality.
 /// </summary>
 Progressive,

 /// <summary>
 /// High quality.
 /// </summary>
 High
}
}
