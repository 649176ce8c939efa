using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for ITarget.
	/// </summary>
	public interface ITarget
	{
		/// <summary>
		/// The tolerance is a size around the point, so hits can be widened separately in x and y.
		/// </summary>
		object	GetTarget(PointF ic, SizeF tolerance);
		bool	IsTarget (PointF ic, SizeF tolerance);
	}
}
