using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
	/// <summary>
	/// What the machine offers for rendering.
	/// </summary>
	public static class Hardware
	{
		public static class Processor
		{
			/// <summary>
			/// Number of logical processors.
			/// </summary>
			public static int Count
			{
				get { return Environment.ProcessorCount; }
			}
		}

		public static class Display
		{
			/// <summary>
			/// Direct3D is not available on this platform, so rendering stays in software.
			/// </summary>
			public static bool SupportsDirect3D
			{
				get { return false; }
			}
		}
	}
}
