using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Model holding one colour.
	/// </summary>
	public interface IColorModel : IModel
	{
		/// <summary>
		/// Color can be both read and written by callers.
		/// </summary>
		Color	Color {set;get;}
	}
}
