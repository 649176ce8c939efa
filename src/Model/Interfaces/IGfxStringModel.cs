/*
 * A text graphic: a generic graphic with text, plus a font, background and shadow colors, and an
 * alignment.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{

	/// <summary>
	/// Summary description for IGfxStringModel.
	/// </summary>
	public interface IGfxStringModel : IGfxGenericModel, IText
	{
		Font			Font					{get;set;}
		Color			TextBackColor			{get;set;}
		Color			TextShadowColor			{get;set;}
		ContentAlignment Alignment				{get;set;}			
	}
}
