/*
 * A list model with one current choice, which can be reached by index or by item.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IOneOfListModel.
	/// </summary>
	public interface IOneOfListModel<T> : IModel, IList<T>
	{
		int		SelectedIndex	{set;get;}
		T		SelectedItem	{set;get;}
	}
}
