/*
 * Common contract for graphic models: a coordinate count, an open or closed outline, fill color,
 * line style and width, end and control markers, a shape and a tree of child graphics. It also
 * takes in model notification, parenting, picking, selection, color and visibility.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IGfxGenericModel.
	/// </summary>
	public interface IGfxGenericModel : IModel, IParent, ITarget, ISelect, IColor, IVisible
	{
		/// <summary>
		/// Only the count is declared here; the coordinates themselves come from the 2D and 3D
		/// sub-interfaces.
		/// </summary>
		int				CoordinateCount				{get;}
		bool			Closed						{set;get;}

		Color			FillColor					{set;get;}
		DashStyle		LineStyle					{set;get;}
		
		Marker			BeginPointStyle				{set;get;}
		Marker			EndPointStyle				{set;get;}
		Marker			ControlMarker				{set;get;}

		float			LineWidth					{set;get;}
		GfxShape		Shape						{get;}

		bool			Created						{get;}

		int				ChildCount					{get;}
		/// <summary>
		/// Children are graphic models themselves, so graphics can nest to any depth.
		/// </summary>
		IList<IGfxGenericModel>	Children			{get;}
		void			AddChild					(IGfxGenericModel obj);
		void			RemoveChild					(IGfxGenericModel child);
		void			RemoveAllChildren			();

		void			Expose						(IGfxGenericModel child);
		bool			IsVirtualParent				{get;}
	}
}
