/*
 * Integer levels that order display layers from bottom to top.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{

	/// <summary>
	/// Summary description for DxLevels.
	/// </summary>
	public struct DxLevels
	{
		/// <summary>
		/// BOTTOM and TOP span the signed 16-bit range, and the named layers between them are
		/// spaced 1000 apart.
		/// </summary>
		public const int BOTTOM			= -32768;
		public const int IMAGE			= 0;
		public const int FUSION			= 1000;
		public const int SHUTTER		= 2000;
		public const int GRAPHICS		= 3000;
		public const int ANNOTATIONS	= 4000;
		public const int TOP			= 32767;
	}
}
