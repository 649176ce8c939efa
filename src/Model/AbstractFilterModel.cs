/*
 * Links filter models into a chain through Predecessor. Each filter forwards its predecessor's
 * change notifications and emptiness to its own listeners.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;


	/// <summary>
	/// Summary description for AbstractFilterModel.
	/// </summary>
	public abstract class AbstractFilterModel : AbstractModel, IFilterModel
	{
		public override bool IsEmpty
		{
			get 
			{ 
				// A filter without a predecessor counts as empty; otherwise emptiness comes from
				// the predecessor.
				if(predecessor==null)
					return true;
				return predecessor.IsEmpty;
			}
		}
		protected internal IFilterModel predecessor;
		public IFilterModel Predecessor
		{
			get {return predecessor;}
			set 
			{
				// Assigning the same instance again does nothing. A new one moves the Change
				// subscription over and sends one change with a null argument.
				if(!object.ReferenceEquals(predecessor,value))
				{
					if(predecessor!=null)
						predecessor.Change -= PredecessorChanged;
					predecessor = value;
					if(predecessor!=null)
						predecessor.Change += PredecessorChanged;
					this.NotifyChange(null);
				}
			}
		}

		private void PredecessorChanged(object sender,object arg)
		{
			this.NotifyChange(arg);
		}
	}
}
