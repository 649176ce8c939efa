#region

using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap
{
	#region

	#endregion

	/// <summary>Statistical results of a <see cref="PixelHistogram" />.</summary>
	[Serializable]
	public struct PixelStatistics
	{
		/// <summary><code>true</code> if valid, <code>false</code> otherwise.</summary>
		public bool Valid;

		/// <summary>number of samples.</summary>
		public int Samples;

		/// <summary>mean.</summary>
		public float Mean;

		/// <summary>minimum.</summary>
		public float Minimum;

		/// <summary>maximum.</summary>
		public float Maximum;

		/// <summary>total.</summary>
		public float Total;

		/// <summary>percentage corresponding to 1%.</summary>
		public float Percent01;

		/// <summary>percentage corresponding to 5%.</summary>
		public float Percent05;

		/// <summary>percentage corresponding to 10%.</summary>
		public float Percent10;

		/// <summary>percentage corresponding to 20%.</summary>
		public float Percent20;

		/// <summary>percentage corresponding to 30%.</summary>
		public float Percent30;

		/// <summary>percentage corresponding to 40%.</summary>
		public float Percent40;

		/// <summary>percentage corresponding to 50%.</summary>
		public float Percent50;

		/// <summary>percentage corresponding to 60%.</summary>
		public float Percent60;

		/// <summary>percentage corresponding to 70%.</summary>
		public float Percent70;

		/// <summary>percentage corresponding to 80%.</summary>
		public float Percent80;

		/// <summary>percentage corresponding to 90%.</summary>
		public float Percent90;

		/// <summary>percentage corresponding to 95%.</summary>
		public float Percent95;

		/// <summary>percentage corresponding to 99%.</summary>
		public float Percent99;

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			// Fields stay at zero and Valid stays false when the histogram had no samples.
			return ObjectInfo.ToString(this);
		}
	}
}
