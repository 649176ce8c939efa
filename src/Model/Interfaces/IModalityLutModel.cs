using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IModalityLutModel.
	/// </summary>
	public interface IModalityLutModel : ILutModel
	{
		/// <summary>
		/// Linear is three-valued, allowing an undetermined state.
		/// </summary>
		ThreeState Linear {set;get;}
	}
}
