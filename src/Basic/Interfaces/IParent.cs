namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Allows to check a graphical objects parent
	/// </summary>
	public interface IParent
	{
		/// <summary>
		/// Parent is typed as object, so callers must cast it to the expected type.
		/// </summary>
		object	Parent {set;get;}
	}
}
