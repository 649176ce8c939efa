/*
 * Shows one or more images in a grid of view areas inside a border-laid-out panel. Images come
 * from one of three sources at a time: Uris, bitmaps, or image models with optional presentation
 * models, since each Init clears the other sources first. UpdateViewGrid sizes the grid to the
 * source count, reuses existing areas in order, adds new ones and disposes the surplus.
 * UpdateViewAreaAt then binds each area to its image or clears it. The grid and its enclosing pane
 * are found among child controls and created on first use.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Interact;
using Zentevik.EvvaVex.Private.Viewing.Display.View;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Viewer
{
	public class Viewer : BasicPanel, ICloneable, IViewer, IName, IGammaCorrection
	{
		static Viewer()
		{
			JLog.Info=VersionInfo.Version;
		}		
		public ViewMode ViewMode
		{
			get
			{
				return this.viewMode;
			}
			set
			{
				this.viewMode=value;
				// Only areas created by UpdateViewGrid receive ViewMode, so the current children
				// are disposed before the grid is rebuilt.
				FormUtil.DisposeChildControls(this.Grid);
				this.UpdateViewGrid();
			}
		}
		public bool HasGfxPlugins
		{
			get
			{
				return false;
			}
		}
		public string RenderContext
		{
			get
			{
				if (this.renderContext!=null) 
				{
					return this.renderContext;
				}
				else
				{
					return this.Name;
				}
			}	
			set
			{
				if (this.renderContext!=value)
				{
					this.renderContext=value;
					this.UpdateViewGrid();
				}
			}
		}
		public GammaCorrection GammaCorrection
		{			
			get
			{
				return null;			
			}
			set
			{
			}
		}

        public Viewer()
		{
			this.InitControl();
			JLog.Info="Created:"+this;
		}
		public void Clear()
		{			
			this.Init((IImageModel[]) null,(IPresentationModel[])null);
		}		
        /// <summary>
        /// Dispatches on the runtime type: single items become one-element arrays, null clears the
        /// viewer, and any other type throws NotSupportedException.
        /// </summary>
        public void Init(Object theImages)
		{ 
			this.Cleanup();
			if (theImages==null)
			{
				this.Clear();
			}
			else if (theImages is Uri)
			{
				this.Init(new Uri[] {(Uri) theImages});
			}
			else if (theImages is System.Drawing.Bitmap)
			{
				this.Init(new System.Drawing.Bitmap[] {(System.Drawing.Bitmap) theImages});
			}
			else if (theImages is IImageModel)
			{
				this.Init(new IImageModel[] {(IImageModel) theImages});
			}
			else if (theImages is Uri[])
			{
				this.Init((Uri[]) theImages);
			}
			else if (theImages is System.Drawing.Bitmap[])
			{
				this.Init((System.Drawing.Bitmap[]) theImages);
			}
			else if (theImages is IImageModel[])
			{
				this.Init((IImageModel[]) theImages);
			}
			else
			{
				throw new System.NotSupportedException();
			}
		}
		private void Init(Uri[] theImages)
		{
			this.Cleanup();
			this.imageUris=theImages;
			this.UpdateViewGrid();
		}
		/// <summary>
		/// Clearing all sources matters because UpdateViewGrid and UpdateViewAreaAt take Uris
		/// first, then bitmaps, then image models.
		/// </summary>
		private void Cleanup()
		{
			this.imageUris=null;
			this.bitmaps=null;
			this.imageModels=null;
			this.presentationStates=null;
		}
		private void Init(System.Drawing.Bitmap[] theImages)
		{
			this.Cleanup();
			this.bitmaps=theImages;
			this.UpdateViewGrid();
		}
		private void Init(IImageModel[] theImages)
		{
			this.Init(theImages,null);
		}
		public void Init(IImageModel[] theImages, IPresentationModel[] thePSs)
		{
			this.Cleanup();
			this.imageModels=theImages;
			this.presentationStates=thePSs;			
			this.UpdateViewGrid();
		}
		public void Init(IImageModel theImage,IPresentationModel thePS)
		{
			IImageModel[] theImages={theImage};
			IPresentationModel[] thePSs={thePS};
			this.Init(theImages, thePSs);
		}
		private void InitControl()
		{
			this.SuspendLayout();
			this.SetStyle(ControlStyles.UserPaint|ControlStyles.Opaque|ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint, true);
			this.Name="Viewer Prototype";
			this.BackColor=System.Drawing.Color.Black;	
			new BorderLayout(this);
			this.ResumeLayout(false);
		}	
		protected override void OnHandleCreated(System.EventArgs e)
		{
			this.UpdateViewGrid();
			base.OnHandleCreated (e);
		}
		private void UpdateViewGrid()
		{			
			Grid.SuspendLayout();
			int imagesCount=this.imageUris!=null ? this.imageUris.Length : 0;
			if (imagesCount==0)
			{
				imagesCount=this.bitmaps!=null ? this.bitmaps.Length : 0;
			}
			if (imagesCount==0)
			{
				imagesCount=this.imageModels!=null ? this.imageModels.Length : 0;
			}

			// Rows are the floor of the square root of count plus one, and columns are the count
			// divided by rows, rounded up: 3 images give 2 by 2, 5 give 2 by 3, 8 give 3 by 3, and
			// 0 gives no cells at all.
			int rows=(int)Math.Sqrt(imagesCount+1);
			int col=(imagesCount/rows);
			if((col*rows)<imagesCount)
			{
				col++;
			}
			int max=rows*col;
			int oldCount=this.Grid.Controls.Count;
			// The child list is copied before any change, because the loop below adds controls and
			// the second loop removes them by their old positions.
			Control[] controls=new Control[oldCount];
			this.Grid.Controls.CopyTo(controls, 0);		
			if ((this.Grid.Rows!=rows) || (this.Grid.Columns!=col))
			{
				this.Grid.Rows=rows;
				this.Grid.Columns=col;
			}
			int imagesCounter;
			for(imagesCounter=0; imagesCounter<max; imagesCounter++)
			{
				Control viewArea;
				if (imagesCounter<oldCount)
				{
					viewArea=controls[imagesCounter];
				}
				else
				{					
					viewArea=new ViewArea(ViewMode);					
					Grid.Controls.Add(viewArea);
				}
				viewArea.TabIndex=imagesCounter;
				viewArea.Dock=DockStyle.None;
				this.UpdateViewAreaAt(imagesCounter);
			}
			// Areas past the new cell count are disposed and removed, so clearing the viewer drops
			// every area.
			while(imagesCounter<oldCount)
			{
				Control viewArea=controls[imagesCounter];
				imagesCounter++;
				viewArea.Dispose();
				Grid.Controls.Remove(viewArea);
			}
			this.Grid.ResumeLayout(true);
		}
		private void UpdateViewAreaAt(int viewerIndex)
		{
			try
			{
				if (viewerIndex<this.Grid.Controls.Count)
				{
					IViewArea viewer=(IViewArea) this.Grid.Controls[viewerIndex];
					IImageModel image=null;
					if (this.imageUris!=null)
					{
						if (viewerIndex<this.imageUris.Length)
						{
							// A Uri whose path is held by an active model yields that shared
							// instance rather than a new one.
							image=Tool.URLImageModel.Create(this.imageUris[viewerIndex]);	
						}
					}
					else if (this.bitmaps!=null)
					{
						if (viewerIndex<this.bitmaps.Length)
						{
							image=Tool.BitmapImageModel.Create(this.bitmaps[viewerIndex]);
						}
					}
					else if (this.imageModels!=null)
					{
						if (viewerIndex<this.imageModels.Length)
						{
							image=this.imageModels[viewerIndex];
						}
					}
					IPresentationModel presentationState=null;
					if (this.presentationStates!=null)
					{
						if (presentationStates.Length>viewerIndex)
						{
							presentationState=this.presentationStates[viewerIndex];
						}
					}
					// A missing or too short presentation array gives that area a new default
					// presentation model.
					if (presentationState==null)
					{
						presentationState=new Model.PresentationModel();
					}
					// An index with no image, such as the fourth cell when three images fill a 2
					// by 2 grid, is cleared instead of initialised.
					if (image!=null)
					{
						viewer.Init(image,presentationState);
					}
					else
					{
						viewer.Clear();
					}
				}
			}
			catch (Exception exception)
			{
				// Errors are logged and shown per area, so one failing image does not stop the
				// remaining cells from being filled.
				JLog.Error=exception;
				JLog.Popup=exception;
			}
		}
		public void NotifyScreenUpdate(Control child)
		{
		}		
		protected override void Dispose(bool disposing)
		{
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    // Clear runs first, so the grid disposes its view areas before the rest of the
                    // child tree.
                    this.Clear();
                    FormUtil.DisposeChildTree(this);
                }
            }
			base.Dispose(disposing);
		}
		string IName.Name
		{
			get
			{ 
				return this.Name;			
			}
			set
			{ 
				this.Name=value;
			}
		}
		private GridPane GridPanel
		{
			get 
			{
				GridPane gridPanel=(GridPane) FormUtil.FindChild(this, typeof(GridPane));
				if(gridPanel==null)
				{
					gridPanel=new GridPane();
					gridPanel.GlassPane=new UIPane();
					// The CENTER tag places the pane in the middle region of the panel's
					// BorderLayout.
					gridPanel.Tag="CENTER";
					this.Controls.Add(gridPanel);						
				}
				return gridPanel;
			}
		}
		private GridControl Grid
		{ 
			get
			{
				GridControl grid=(GridControl) FormUtil.FindChild(GridPanel, typeof(GridControl));
				if(grid==null)
				{
					grid=new GridControl(1,1,2);
					grid.BackColor=System.Drawing.Color.Black;
					GridPanel.ContentPane=grid;
				}
				return grid;
			}
		}
		/// <summary>
		/// The copy shares the source arrays rather than duplicating them; setting ViewMode
		/// rebuilds its grid before the sources are assigned, so its areas are bound when its
		/// handle is created.
		/// </summary>
		public object Clone()
		{
			Viewer viewer=new Viewer();
			viewer.ViewMode=this.ViewMode;
			viewer.imageUris=this.imageUris;
			viewer.bitmaps=this.bitmaps;
			viewer.imageModels=this.imageModels;
			viewer.presentationStates=this.presentationStates;
			return viewer;
		}
		
		private class GridPane : RootPane
		{
			public GridPane()
			{
			}
		}		
		private System.Uri[] imageUris;
		private System.Drawing.Bitmap[] bitmaps;
		private IImageModel[] imageModels;
		private IPresentationModel[] presentationStates;
		private Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants.ViewMode viewMode=Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants.ViewMode.Software;
		private string renderContext;						
        
	}
}
