/*
 * Holds fixed factors for converting inches to points or millimetres, and color channels to a gray
 * value.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants
{
	/// <summary>
	/// Summary description for Values.
	/// </summary>
	public struct Values
	{
		public const float POINTS_PER_INCH  = 72.27F;
		public const float MM_PER_INCH      = 25.4F;
		/// <summary>
		/// The three gray weights sum to 1.0, so full red, green and blue give full gray.
		/// </summary>
		public const float RED_TO_GRAY      = 0.299F;
		public const float GREEN_TO_GRAY    = 0.587F;
		public const float BLUE_TO_GRAY     = 0.114F;
	}
}
