namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// The ImageType indicates the representation of the image.
/// </summary>
public enum ImageType {

 /// <summary>
 /// Undefined in early stage or not compatible with our own ImageType enumeration.
 /// </summary>
 Undefined = 0,

 /// <summary>
 /// Unsigned byte, grayscale.
 /// </summary>
 ByteGray = 1,

 /// <summary>
 /// Short signed, grayscale.
 /// </summary>
 ShortGray = 2,

 /// <summary>
 /// Integer signed, grayscale.
 /// </summary>
 IntGray = 3,

 /// <summary>
 /// Byte unsigned, RGB packed(r=bits 0-7,g=bits 8-15,b=bits 16-23).
 /// Windows: x86 -> RGB becomes BGR and sequential respresentation becomes BGR. <see
 /// cref="ImageType.IntBGR"/>
 /// </summary>
 IntRGB = 4,

 /// <summary>
 /// Byte unsigned, ARGB packed (a=bits 24-31,r=bits 0-7,g=bits 8-15,b=bits 16-23).
 /// </summary>
 IntARGB = 5,

 /// <summary>
 /// Windows: x86 -> RGB becomes BGR and sequential respresentation becomes BGR.
 /// </summary>
 IntBGR = 6,

 /// <summary>
 /// Byte, packed representation of 24 bit.
 /// R, G, B with bytes subsequent in memory.
 /// </summary>
 Byte3RGBPi = 7,

 /// <summary>
 ///  Byte, representation of 24 bit.
 /// Pixel data consists of three R, three G and three B bytes
 /// but are rearranged as R,B then G then G,R then B then B,G
 /// in this order.
 /// </summary>
 Byte3RGBBi = 8,

 /// <summary>
 /// 16 bit floating point per sample and 4 samples per pixel, representing floating point
 /// values with a multiplier for the r,g,b part, and a higher resolution alpha.
 /// </summary>
 Float16BGRA = 9,

 /// <summary>
 /// Unsigned short format to simplify compatibility. Representation of unsigned short as:
 /// RGB565. Defined to be RGB packed (r=bits 11-15, g=bits 5-10,
 /// b=bits 0-4).
 /// </summary>
 RGB565 = 10,
}
}
