/*
 * Prints a set of view areas, one page for each area that holds an image model. It also offers a
 * small non-modal form whose Print, Page Setup and Preview buttons share one print document. Each
 * page is rendered off screen through a temporary view area built from the source area's image and
 * presentation models, then drawn scaled into the page's margin bounds. The document keeps a
 * cursor over the areas that OnBeginPrint resets and OnPrintPage advances.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.View;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
	public class ViewAreaPrintDocument : PrintDocument
	{
		public ViewAreaPrintDocument(ViewArea[] aViewAreas)
		{			
			this.viewAreas= aViewAreas;
			// A null or empty array, or a null first entry, leaves viewAreas null, so OnPrintPage
			// logs a message and prints nothing.
			if ((this.viewAreas==null) || (this.viewAreas.Length==0) || (this.viewAreas[0]==null))
			{
				JLog.Info="No viewArea to print.";
				this.viewAreas=null;
				return;
			}
			// Page numbers are zero-based indexes into the array; three areas give FromPage 0,
			// ToPage 2 and MaximumPage 2.
			this.PrinterSettings.FromPage=0;
			this.PrinterSettings.ToPage=viewAreas.Length-1;
			this.PrinterSettings.MaximumPage=viewAreas.Length-1;
		}
		protected override void OnBeginPrint(PrintEventArgs e) 
		{
			// Resetting the cursor lets a preview and a later print of the same document each
			// start at the first area.
			index=0;			
			base.OnBeginPrint (e);			
		}
		protected override void OnEndPrint(PrintEventArgs e)
		{
			base.OnEndPrint (e);
		}
		protected override void OnPrintPage(PrintPageEventArgs ev) 
		{
			if ((this.viewAreas==null) || (this.viewAreas.Length==0) || (this.viewAreas[0]==null))
			{
				JLog.Popup="No viewArea to print.";
				return;
			}
			// Areas without an image model are skipped, so they never take a page.
			while((index<this.viewAreas.Length) && (this.viewAreas[index].GetImageModel(null)==null))
			{
				index++;
			}
			if (index<this.viewAreas.Length)
			{
				ViewArea viewArea=this.viewAreas[index];
				Rectangle bounds=ev.MarginBounds;
				// The bitmap matches the margin size and takes its resolution from the on-screen
				// area's graphics.
				Bitmap bitmap=new Bitmap(bounds.Width, bounds.Height, viewArea.CreateGraphics());
				Graphics bitmapGraphics=Graphics.FromImage(bitmap);

				// A separate area sized to the margins renders the same models, so the on-screen
				// area keeps its size and state.
				ViewArea viewArea2=new ViewArea();
				viewArea2.Init(viewArea.GetImageModel(null),viewArea.GetPresentationModel(null));
				viewArea2.Size=bounds.Size;

				RenderEventArgs viewUpdate=new RenderEventArgs(bitmapGraphics, new Rectangle(0, 0, bitmap.Width, bitmap.Height), ViewMode.Software);
                viewArea2.Print(viewUpdate, MIPColors.PAPER_BACKGROUND);

                viewArea2.Dispose();
				bitmapGraphics.Dispose();
				ev.Graphics.DrawImage(bitmap, ev.MarginBounds);

				bitmap.Dispose();
				index++;
			}
			// Skipping trailing empty areas here makes HasMorePages false when only empty areas
			// remain; for areas A, empty, B, page one prints A and moves the cursor to B, and page
			// two prints B and ends.
			while ((index<this.viewAreas.Length) && (this.viewAreas[index].GetImageModel(null)==null))
			{
				index++;
			}
			ev.HasMorePages=index<viewAreas.Length;
		}
		private ViewArea[] viewAreas;
		private int index=0;
	}
	public class ViewAreaPrintTool : EasyForm
	{
		public ViewAreaPrintTool(Form owner) : this(owner, ViewAreaPrintTool.GetViewAreas(owner))
		{
		}
		public ViewAreaPrintTool(Form owner, ViewArea[] areas) 
		{
			this.Owner=owner;			
			this.InitControl(areas);
			this.Show();
			this.TopMost=false;
		}
		private void InitControl(ViewArea[] areas)
		{ 
			Font=FontFactory.PreferredFont;
			this.Text="Print Tool";
			TabControl tabControl=new TabControl();
			tabControl.Appearance=TabAppearance.Normal;
			tabControl.Dock=DockStyle.Fill;
			this.Controls.Add(tabControl);
			TabPage page=new TabPage("Print");
			Control panel=new Panel(areas);
			panel.Dock=DockStyle.Fill;
			page.Controls.Add(panel);
			tabControl.Controls.Add(page);
			this.ClientSize=Resources.Scale(new Size(240, 120));
		}
		public static ViewArea[] GetViewAreas(Form form)
		{
			IList viewAreas=FormUtil.FindChildren(form, typeof(ViewArea));		
			ViewArea[] areas=(ViewArea[])ArrayFactory.ToArray(viewAreas);
			return areas;
		}
		public class Panel : BasicUIPanel
		{			
			public Panel(Form owner) : this(GetViewAreas(owner))
			{
			}
			public Panel(ViewArea[] areas) 
			{
				this.viewAreas=areas;
				new GridLayout(this, 0,1,2,2);
				this.Controls.Add(new PrintButton());
				this.Controls.Add(new PageSetupButton());
				this.Controls.Add(new PrintPreviewButton());
			}			
			public class PrintButton : EasyButton
			{
				public PrintButton() : base("Print ...")
				{
				}
				public override void Action(object sender, EventArgs e)
				{
					try
					{
						PrintDialog dialog=new PrintDialog();
						// The button must be a direct child of a Panel, because the document is
						// reached through Parent.
						dialog.Document=((Panel)this.Parent).PrintDocument;
						if (dialog.ShowDialog()==DialogResult.OK)
						{
							dialog.Document.Print();
						}
					}
					catch (Exception exception)
					{
						JLog.Info=exception;
					}
				}
			}
			public class PageSetupButton : EasyButton
			{
				public PageSetupButton() : base("Page Setup ...")
				{
				}
				public override void Action(object sender, EventArgs e)
				{
					PageSetupDialog dialog=new PageSetupDialog();
					dialog.Document=((Panel)this.Parent).PrintDocument;
					dialog.ShowDialog();
				}
			}
			public class PrintPreviewButton : EasyButton
			{
				public PrintPreviewButton() : base("Preview ...")
				{
				}
				public override void Action(object sender, EventArgs e)
				{
					PrintPreviewDialog dialog=new PrintPreviewDialog();
					dialog.TopMost=true;
					dialog.Document=((Panel)this.Parent).PrintDocument;
					PrintController controller=dialog.Document.PrintController;
					// As in PrintUtil.Preview: Mono's preview keeps a print dialog's controller and
					// leaves its own on the document.
					dialog.Document.PrintController=null;
					dialog.ShowDialog();
					// The saved controller is put back after the preview closes, so later prints
					// use it.
					dialog.Document.PrintController=controller;
				}
			}
			/// <summary>
			/// Created once and reused, so settings chosen in Page Setup carry over to Print and
			/// Preview.
			/// </summary>
			private PrintDocument PrintDocument
			{
				get
				{
					if (this.printDocument==null)
					{
						this.printDocument=new ViewAreaPrintDocument(viewAreas);
					}
					return this.printDocument;
				}
			}			
			private ViewArea[] viewAreas;
			private PrintDocument printDocument;
		}
	}
}
