namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// SampleMode indicates the way a pixel is composed out of its samples.
/// It basically notifies the transformer what kind of sample interleaving scheme is used.
/// </summary>
public enum SampleMode {

 /// <summary>
 /// Packed into one value/number.
 /// </summary>
 Packed,

 /// <summary>
 /// Each sample is represented conesecutively,
 /// all the first samples of a bands, then all second samples etc.
 /// Used with the ByteMangler::Interleave "raw" implementation.
 /// RGBRGBRGB->RRRGGGBBB e.g.
 /// </summary>
 PixelInterleaved,

 /// <summary>
 /// The samples are represented consecutively so that 
 /// after the first sample of every band, followed by all second samples.
 /// The last ones are the ones with the opposite representation order.
 /// Used with the D3DQuadsGfxRenderer::Initialize method "fast" implementation.
 /// 0 20 30 40 ... 0 20 30 40 -> 0 21 0 21 30 41 30 41....
 /// </summary>
 BandInterleaved
}
}
