namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IPrintInfo.
	/// </summary>
	public interface IPrintInfo
	{
		/// <summary>
		/// These flags tell the print path which passes a printable object requires.
		/// </summary>
		bool	NeedsGraphics	{get;}
		bool	NeedsRendering	{get;}
	}
}
