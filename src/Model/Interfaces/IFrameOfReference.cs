using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IFrameOfReference.
	/// </summary>
	public interface IFrameOfReference
	{
		/// <summary>
		/// Matches the key passed to IDisplacementMatrixProvider.GetMatrix.
		/// </summary>
		string FrameOfReferenceUid {get;}
	}
}
