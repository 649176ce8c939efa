using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IDXControl.
	/// </summary>
	public interface IDXControl : IDisposable
	{
		/// <summary>
		/// Target and Bitmap are write-only and are set before Init creates the device.
		/// </summary>
		Control		Target	{set;}
		Bitmap		Bitmap	{set;}

		/// <summary>
		/// Initializes the DirectX object Device
		/// </summary>
		void		Init		();

		void		Invalidate	();
		/// <summary>
		/// IsValid reports whether the surface can be painted without calling Init again;
		/// Invalidate clears that state.
		/// </summary>
		bool		IsValid		();
		void		Paint		();
	}
}
