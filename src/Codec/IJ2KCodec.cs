using System.Drawing;
using System.IO;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Codec
{
	/// <summary>
	/// Summary description for IJ2KCodec.
	/// </summary>
	public interface IJ2KCodec
	{
		Bitmap	Bitmap		{get;}
		
		/// <summary>
		/// The source is typed as object, so accepted inputs depend on the implementation.
		/// </summary>
		void	Init		(object		aSource);
		void	Write		(Stream		output);
	}
}
