/*
 * Wraps an image addressed by a Uri as an image model whose codec and pixmap are built from that
 * address. A static registry keyed by AbsolutePath lets active models be shared. Create returns
 * the registered model for a path, or a new one. A new model joins the registry only when Activate
 * runs, and leaves it when DeActivate finds it no longer active. Registry access is locked on the
 * dictionary itself.
 */
using System;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Codec;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
	public class URLImageModel  : ImageModel
	{
		private static readonly Dictionary<string, URLImageModel> activeModels = new Dictionary<string, URLImageModel>();
        public static Dictionary<string, URLImageModel> ActiveModels
        {
            get { return URLImageModel.activeModels; }
        }
		public Uri Image
		{
			get
			{
				return this.url;
			}
			set
			{
					// Only a change of AbsolutePath, or a null on either side, rebuilds the codec;
					// setting a Uri with the same path keeps the current Resource.
					if ((this.url==null) || (value==null) || (this.url.AbsolutePath!=value.AbsolutePath))
					{
						this.url=value;
						this.Resource=null;
						if (this.url!=null)
						{
							this.Resource=new ImageCodec(this.url);
						}
					}
			}
		}
			
		override protected IPixMap PixMap
		{
			get
			{
				if (this.pixmap==null)
				{
					this.pixmap=new ImagePixMap((ICodec)this.Resource);
				}
				return this.pixmap;
			}
		}
		public override string UID
		{
			get
			{
				if (this.uid==null)
				{
					if (this.Image!=null)
					{
						// For example a path of /scans/a.png gives the cached id
						// URLImageModel/scans/a.png.
						this.uid=this.GetType().Name+this.Image.AbsolutePath;
					}
					else
					{
						this.uid=base.UID;
					}
				}
				return this.uid;
			}
		}
		public static URLImageModel Create(Uri anUrl)
		{
			URLImageModel m;
			lock (activeModels)
			{
				activeModels.TryGetValue(anUrl.AbsolutePath, out m);
			}
			if (m!=null)
			{
				return m;
			}
			else
			{
				return new URLImageModel(anUrl);
			}
		}
		private URLImageModel(Uri anUrl)
		{
			// Image is set first because PixMap builds its pixmap from the Resource that this
			// setter creates.
			this.Image=anUrl;
			this.Init(this.PixMap, ImageType.Undefined);
		}
		public override void Activate()
		{
			lock(this)
			{
				if (!this.IsActive())
				{
					lock (activeModels)
					{
						activeModels[this.Image.AbsolutePath]=this;
					}
				}
				base.Activate();
			}
		}
		public override void DeActivate()
		{
			lock(this)
			{
				base.DeActivate();
				if (!this.IsActive())
				{
					lock (activeModels)
					{
						activeModels.Remove(this.Image.AbsolutePath);
					}
				}
			}
		}
		protected override void Dispose(bool disposing)
		{
            if (!this.IsDisposed)
            {
                if (disposing)
                {
				    this.Image=null;
                }
            }
			base.Dispose(disposing);
		}
		public override object Clone()
		{
			return this.DeepClone();
		}
		public override object DeepClone()
		{
			return URLImageModel.Create(this.Image);
		}
		private Uri url;
	}
}
