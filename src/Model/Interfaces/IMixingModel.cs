/*
 * Settings that mix a contrast image with mask images: an enable flag, subtraction, mask and mix
 * operations, mask identifiers, an offset, rescale and landmark factors, a shift and three
 * lookup-table arrays.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{

	/// <summary>
	/// Summary description for IMixingModel.
	/// </summary>
	public interface IMixingModel : IModel
	{
		bool				Enabled				{set;get;}

		SubtractionType		SubtractionType		{set;get;}
		MaskOperation		MaskOperation		{set;get;}
		MixOperation		MixOperation		{set; get;}
		/// <summary>
		/// Masks are referred to by identifier strings and are not held as images.
		/// </summary>
		string[]			MaskUids			{set; get;}
		UInt32				Offset				{set; get;}
		double				RescaleFactor		{set; get;}
		float				LandMarkFactor		{set; get;}
		SizeF				ShiftA				{set; get;}

		Array				GainLutData			{set; get;}
		Array				ContrastImageLutData {set; get;}
		Array				MaskImageLutData	{set; get;}
	}
}
