/*
 * Base for models with an activation count that must be balanced. Every Activate needs a later
 * DeActivate. Disposing a still-active model is an error, and tracing can record where the last
 * activation came from.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using System;
	using System.Diagnostics;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;


	/// <summary>
	/// Summary description for AbstractModel.
	/// </summary>
	public abstract class AbstractModel : Notifier, IModel
	{
		public virtual object Resource
		{
			get {return resource;}
			set {this.resource = value;}
		}
		public virtual bool IsEmpty
		{
			get { return false; }
		}

		private object resource;
		private string name;
		public virtual string Name
		{
			get { return name; }
			set { this.name = value; }
		}
		public virtual void Reset()
		{
		}

		private int activeCount = 0;
		private System.Diagnostics.StackTrace activateTrace = null;
		public virtual void Activate()
		{
            lock(this)
            {
			    this.activeCount++;
			    if(tracingEnabled)
			    {
				    // When tracing is on, the stack of the most recent Activate is kept for the
				    // dispose error message.
				    activateTrace = new System.Diagnostics.StackTrace();
			    }
            }
		}

		public virtual void DeActivate()
		{
            lock(this)
            {
                if (0 < this.activeCount)
                {
                    this.activeCount--;
                    if (tracingEnabled)
                    {
                        if (activeCount == 0)
                        {
                            activateTrace = null;
                        }
                    }
                }
                else
                {
                    // Calling DeActivate more often than Activate throws instead of letting the
                    // count go negative.
                    throw new InvalidOperationException("DeActivate unactivated model.");
                }
            }
		}

		protected internal int ActiveCount{ get { return activeCount; } }

		public bool IsActive()
		{
			return this.ActiveCount > 0;
		}

		private static bool tracingEnabled = false;
		public static bool TracingEnabled
		{
			get { return tracingEnabled; }
			set { tracingEnabled = value; }
		}
		protected override void Dispose(bool disposing)
		{
			this.Disposing = true;
			if(!this.IsDisposed && IsActive())
			{
				string msg = "Disposing active model.";
				if(tracingEnabled)
				{
					msg += "\nACTIVATION TRACE:\n"+this.activateTrace;
				}
				// An explicit Dispose of an active model throws, while the finalizer path only
				// logs the message.
				if(disposing)
				{
					throw new InvalidOperationException(msg);
				}
				else
				{
					JLog.Error = msg;
				}
			}
			base.Dispose(disposing);
		}

		public override string ToString()
		{
			string info = resource!=null?resource.ToString():"";
			return ObjectInfo.ToString(this)+"\n"+info;
		}

		public virtual object DeepClone()
		{
			AbstractModel o = this.Clone() as AbstractModel;
			// The copy starts unactivated, whatever the source's count.
			o.activeCount = 0;
			return o;
		}
	}
}
