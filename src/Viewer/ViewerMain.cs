/*
 * Runs a test window around a Viewer: Main registers plugins and interaction flags, then runs the
 * form. The form lays out menus, a west column of tool buttons, an empty south panel and the
 * viewer, each placed in a BorderLayout region chosen by the control's Tag. Both the File menu
 * item and the File button reach PopupFileDialog, which turns the chosen files into Uris and hands
 * them to the viewer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;
using Zentevik.EvvaVex.Private.Viewing.Display.Interact;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Viewer
{
	public class ViewerMain : EasyForm
	{
		[STAThreadAttribute]
		private static void Main()
		{
			// The plugin and pane settings are made before the form is constructed and
			// Application.Run shows it.
			PluginManager.AlwaysPopup=true;
			PluginManager.Add("Kai");
			PluginManager.Add("ViewerTools");
			UIPane.DefaultHandlersEnabled=true;
			UIPane.DisableForeignHandler=true;
			Application.Run(new ViewerMain());
		}
		public ViewerMain() : this(null)
		{
		}
		public ViewerMain(Form owner)
		{
			this.Owner=owner;

			this.InitControl();
		}
		private void InitControl()		
		{			
			this.SuspendLayout();
			// Closing the form runs JFormClosed, which releases the viewer reference before
			// forcing collection.
			this.Closed+=new EventHandler(JFormClosed);
			this.Font=FontFactory.PreferredFont;
			this.Name="ViewerMain";
			this.Text="Display Component Test Vehicle. "+VersionInfo.Version;

			this.BackColor=System.Drawing.Color.Black;
			
			MenuItem file=new MenuItem();
			file.Text="File";
			file.Index=0;
			file.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {			
					new LoadFileMenuItem(),
					new ViewerTools.PrintMenuItem(),
					new ViewerTools.EnvironmentInfoMenuItem(),
					new ViewerTools.ProcessInfoMenuItem(),
					new ViewerTools.SystemInfoMenuItem(),
					new ViewerTools.ExitMenuItem()});
			
			MenuItem tools=new MenuItem();
			tools.Text="Tools";
			tools.Index=1;
			tools.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {
					new ViewerTools.CaptureMenuItem(),
					new ViewerTools.MIPToolsMenuItem()});

			MenuItem help=new MenuItem();
			help.Text="Help";
			help.Index=2;
			help.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {
					new ViewerTools.VersionMenuItem()});
			
			Menu=new System.Windows.Forms.MainMenu();
			Menu.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {
					file,
					tools,
					help});
			new BorderLayout(this,4,4);
			Control westButtons=this.WestButtonPanel();
			westButtons.Tag="WEST";		
			this.Controls.Add(westButtons);
			
			Control southButtons=this.SouthButtonPanel();
			southButtons.Tag="SOUTH";		
			this.Controls.Add(southButtons);
			
			this.CreateViewer();
			this.ResumeLayout(false);
		}	
	
		private void JFormClosed(object sender, EventArgs e)
		{
			this.viewer=null;
			// Collecting, waiting for finalizers and collecting again also frees objects that
			// become unreachable only once their finalizers have run.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}
		protected override Size DefaultSize
		{
			get
			{
				return Resources.Scale(new Size(700,600));
			}
		}
		public void PopupFileDialog()
		{
			try
			{
				OpenFileDialog openDialog = new OpenFileDialog();
           
				openDialog.InitialDirectory = "C:";
				openDialog.AddExtension=true;
				openDialog.Multiselect=true;
				openDialog.FilterIndex = 1;
				openDialog.RestoreDirectory = true;
				openDialog.Title = "Select Files";
           
				if(openDialog.ShowDialog() == DialogResult.OK)
				{   	
					String[] files=openDialog.FileNames;
					// Files are sorted before conversion, so grid cells follow the sorted order
					// rather than the dialog's selection order.
					Sort.Quick(files, null);
					System.Uri[] names=new Uri[files.Length];
					for(int i=0;i<files.Length;i++)
					{
						// Builds a file Uri from the absolute path; URLImageModel keys its shared
						// models on the resulting AbsolutePath.
						names[i]=new Uri(files[i]);
					}
					// The Uri array passes through the viewer's public Init(object), which
					// dispatches it to the Uri branch and rebuilds the grid with one cell per
					// file.
					viewer.Init(names);
					
				}
			}
			catch(Exception exception)
			{
				// Any failure in the dialog or while building Uris is reported in a popup rather
				// than thrown.
				JLog.Popup=exception;
			}
		}
		public class LoadFileMenuItem : EasyMenuItem
		{
			public LoadFileMenuItem() : base("File...")
			{		
			}
			public override void Action(object sender, System.EventArgs e)
			{
				// The menu item reaches the form through its main menu, while LoadFilesButton
				// walks up its parent chain; both need a ViewerMain.
				ViewerMain viewer=(ViewerMain) GetMainMenu().GetForm();
				viewer.PopupFileDialog();
			}
		}
		private Control WestButtonPanel()
		{
			Panel panel=new BasicUIPanel();	
			StackLayout buttonsLayout=new StackLayout(panel,0,2,2);
			
			panel.Controls.Add(new LoadFilesButton());
			panel.Controls.Add(new ViewerTools.PrintButton());
			panel.Controls.Add(new ViewerTools.LutButton());
			panel.Controls.Add(new ViewerTools.GfxButton());
			panel.Controls.Add(new ViewerTools.HistogramButton());
			panel.Controls.Add(new ViewerTools.LutButton());	
			panel.Controls.Add(new ViewerTools.IppPopupButton());
			panel.Controls.Add(new ViewerTools.LogButton());					
			panel.Controls.Add(new ViewerTools.ExitButton());
			// The panel takes the stack layout's preferred size, so the west column fits its
			// buttons.
			panel.ClientSize=buttonsLayout.PreferredSize;
			return panel;				
		}
		private Control SouthButtonPanel()
		{
			Panel panel=new BasicUIPanel();	
			FlowLayout statusFlowLayout=new FlowLayout(panel,2,2,2);
			panel.ClientSize=statusFlowLayout.PreferredSize;
			return panel;
		}		
		private void CreateViewer()
		{
			this.viewer=new Viewer();
			this.viewer.TabIndex=0;
			viewer.Tag="CENTER";
			this.Controls.AddRange(new Control[] {viewer});	
		}
		private class LoadFilesButton : EasyButton
		{
			public LoadFilesButton() : base("File...")
			{		
			}
			public override void Action(object sender, System.EventArgs e)
			{
				ViewerMain viewer=(ViewerMain) FormUtil.FindParent(this,typeof(ViewerMain));
				viewer.PopupFileDialog();					
			}
		}
		
		private Viewer viewer;
	}
}
