namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IFloatModel.
	/// </summary>
	public interface IFloatModel : IModel
	{
		float	Value {set;get;}
		/// <summary>
		/// Precision and SignificantDigits control how Value is rounded and shown.
		/// </summary>
		float	Precision {set;get;}
		int		SignificantDigits {set;get;}
	}
}
