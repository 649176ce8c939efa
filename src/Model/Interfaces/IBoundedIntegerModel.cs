/*
 * Integer model with lower and upper bounds and an extent; SetBounds sets both bounds in one call.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IBoundedIntegerModel.
	/// </summary>
	public interface IBoundedIntegerModel : IIntegerModel
	{
		int		Lower {set;get;}
		int		Upper {set;get;}
		int		Extent {set;get;}

		void	SetBounds(int newLower, int newUpper);
	}
}
