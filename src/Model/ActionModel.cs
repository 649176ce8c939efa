/*
 * Change-notifying model for a boolean trigger. With AutoDeactivate on, setting Active to true
 * notifies listeners and then falls back to false without a second notification.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;


	/// <summary>
	/// Description of ActionModel.
	/// </summary>
	public class ActionModel : AbstractModel, IActionModel
	{
		protected internal bool active = false;
		protected internal bool autoDeactivate = true;

		public virtual bool Active
		{
			get { return active;}
			set 
			{
				if(active!=value)
				{
					active = value;
					this.NotifyChange(null);
					// Listeners see Active as true only during NotifyChange; afterwards it reads
					// false again.
					if(autoDeactivate)
						active = false;
				}
			}
		}
		public virtual bool AutoDeactivate
		{
			get { return autoDeactivate;}
			set { autoDeactivate = value;}
		}
	}
}
