namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// Constants related to filtering.
/// </summary>
public struct FilterConstants {

 /// <summary>
 /// Minimum for all the enhancement kernel sizes.
 /// </summary>
 public const int MIN_ENHANCEMENT_KERNEL_SIZE_X = 3;

 /// <summary>
 /// Minimum for all the enhancement kernel sizes.
 /// </summary>
 public const int MIN_ENHANCEMENT_KERNEL_SIZE_Y = 1;

 /// <summary>
 /// Maximum for all the enhancement kernel sizes.
 /// </summary>
 public const int MAX_ENHANCEMENT_KERNEL_SIZE_X = 255;

 /// <summary>
 /// Maximum for all the enhancement kernel sizes.
 /// </summary>
 public const int MAX_ENHANCEMENT_KERNEL_SIZE_Y = 255;

 /// <summary>
 /// Extra Small Kernel Size.
 /// </summary>
 public const int KERNEL_SIZE_EXTRA_SMALL = 3;

 /// <summary>
 /// Small Kernel Size.
 /// </summary>
 public const int KERNEL_SIZE_SMALL = 5;

 /// <summary>
 /// Medium Kernel Size.
 /// </summary>
 public const int KERNEL_SIZE_MEDIUM = 7;

 /// <summary>
 /// Large Kernel Size.
 /// </summary>
 public const int KERNEL_SIZE_LARGE = 9;
}

/// <summary>
/// Filter type.
/// </summary>
public enum FilterType {

    /// <summary>
    /// Adaptive filter estimates local statistics from a defined neighbourhood/kernel in
    /// the input image and replaces the pixelvalue in the output image 
    /// based on these statistics. 
    /// </summary>
    NonAdaptive,

    /// <summary>
    /// Signal weighted mapping is an image mapping mehtod that reduces noise.
    /// This noise suppression function is based on a Gaussian distibution function with
    /// standard deviation 'sigma'. In combination with a nonlinear noise suppression
    /// filter a noise suppression with adaptive blurring effect occurs. 
    /// </summary>
    SignalWeighted,

    /// <summary>
    /// Harmonize is an improved Signal Weighted mapping method. The inputimage is first
    /// filtered with SW mapping and a signal based interpretation of this filtered image
    /// forms an weighting matrix combined with the kernel for the noise suppression.
    /// </summary>
    Harmonize
}

}
