using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Provides the displacement matrix for a frame of reference.
	/// </summary>
	public interface IDisplacementMatrixProvider
	{
		/// <summary>
		/// The frame of reference is given as a string identifier; the matrix returned is for that
		/// frame only.
		/// </summary>
		Matrix3D	GetMatrix	(string frameOfReference);
	}
}
