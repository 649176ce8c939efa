/*
 * Model of blending settings: an alpha, a color key, a threshold, a three-state underlying choice
 * and a flag that excludes gray.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IBlendModel.
	/// </summary>
	public interface IBlendModel : IModel
	{
		float			Alpha {set;get;}
		Color			ColorKey {set;get;}
		float			Threshold {set;get;}
		ThreeState		Underlying {set;get;}
		bool			ExcludeGray {set;get;}
	}
}
