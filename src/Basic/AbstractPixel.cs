namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// AbstractPixel is an abstract class that defines the basic an icon pixel implment.
	/// </summary>
	public abstract class AbstractPixel
	{
		/// <summary>
		/// Protected so that only subclasses can construct instances; the class declares no members
		/// of its own.
		/// </summary>
		protected AbstractPixel()
		{
			
		}
		

	}
}
