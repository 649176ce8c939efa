namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IBoundedFloatModel.
	/// </summary>
	public interface IBoundedFloatModel : IFloatModel
	{
		float Lower {set;get;}
		float Upper {set;get;}

		/// <summary>
		/// Sets both bounds in one call so that no intermediate state has Lower above Upper.
		/// </summary>
		void SetBounds(float newLower, float newUpper);
	}
}
