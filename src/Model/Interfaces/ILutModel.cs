/*
 * Model of the display lookup table: contrast, brightness, window width and center, smoothing,
 * sigmoid shape, color scale, inversion, level detection, white suppression, contrast stretch and
 * histogram equalization. The resulting mapping is exposed as a sampled function, and further
 * functions can be added at its front or back.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for ILutModel.
	/// </summary>
	public interface ILutModel : IModel
	{
		float				Contrast			{set;get;}
		float				Brightness			{set;get;}
		float				WindowWidth			{set;get;}
		float				WindowCenter		{set;get;}
		float				SmoothFactor		{set;get;}
		bool				Sigmoid				{set;get;}
		ColorScale			ColorScale			{set;get;}
		bool				Invert				{set;get;}

		/// <summary>
		/// Only the switch can be set; the detection color and the low and high limits can only be
		/// read.
		/// </summary>
		bool				LevelDetect			{set;get;}
		Color				LevelDetectColor	{get;}
		float				LevelDetectLow		{get;}
		float				LevelDetectHigh		{get;}

		bool				WhiteSuppress		{set;get;}
		/// <summary>
		/// Black and white levels can only be read here.
		/// </summary>
		float				BlackLevel			{get;}
		float				WhiteLevel			{get;}
		SampledFunction		LutFunction			{get;}

		bool				LevelDetectTranslucent	{set;get;}
		bool				ContrastStretch		{set;get;}
		float[]				AppliedContrastStretchValues {set;get;}
		bool				HistogramEqualize	{set;get;}

		void				TriggerContrastStretch(bool propagateToResource, bool ignoreModality);

		void				AddFirst(SampledFunction f);
		void				AddLast(SampledFunction f);
	}
}
