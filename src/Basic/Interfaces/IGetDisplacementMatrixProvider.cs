namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Gives access to the provider of displacement matrices
	/// </summary>
	public interface IGetDisplacementMatrixProvider
	{
		/// <summary>
		/// The provider can be replaced at run time through this setter.
		/// </summary>
		IDisplacementMatrixProvider		DisplacementMatrixProvider { set; get; }
	}
}
