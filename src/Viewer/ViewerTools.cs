/*
 * Collects static diagnostic text about the running process and its environment, and defines the
 * nested menu items and buttons the viewer's UI uses for exiting, info, capture, printing,
 * external tools and runtime switches. Each nested class passes its caption to the EasyMenuItem or
 * EasyButton base and overrides Action, the handler run on click. Many actions first find the top
 * owner or containing form, then search its child controls by type (ViewArea, ImageArea, IViewer)
 * and act on what they find. The Cache, Trash and Garbage buttons copy a static flag into Selected
 * when built and write the toggled value back to that flag on each click.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Tool;
using Zentevik.EvvaVex.Private.Viewing.Display.View;
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Viewer
{
    public class ViewerTools
    {
        /// <summary>
        /// The private constructor stops instantiation, so the class only serves as a holder for
        /// static members and nested types.
        /// </summary>
        private ViewerTools()
        {
        }

        #region  info

        public static string ProcessInfo
        {
            get
            {
                // The interpolated string formats the current Process through Msg and calls its
                // ToString, so the text is rebuilt on every read.
                return $"{new Basic.Log.Msg(Process.GetCurrentProcess())}";
            }
        }

        public static string EnvironmentInfo
        {
            get
            {
                // The environment variable dump comes first and is followed by a newline, then
                // each labelled Msg.Format entry is appended in the order written here.
                return $"{new Basic.Log.Msg(Environment.GetEnvironmentVariables())}\n"
                + Basic.Log.Msg.Format("MachineName", Environment.MachineName)
                + Basic.Log.Msg.Format("OSVersion", Environment.OSVersion)
                + Basic.Log.Msg.Format("SystemDirectory", Environment.SystemDirectory)
                + Basic.Log.Msg.Format("UserDomainName", Environment.UserDomainName)
                + Basic.Log.Msg.Format("UserName", Environment.UserName)
                + Basic.Log.Msg.Format("Version", VersionInfo.DotNet)
                + Basic.Log.Msg.Format("WorkingSet", Environment.WorkingSet)
                + Basic.Log.Msg.Format("Ipp", IppWrapper.Info)
                ;
            }
        }
        #endregion

        public static ViewArea[]GetViewAreas(System.Windows.Forms.Form form)
        {
            // The search yields every child control of type ViewArea under the form.
            var children = FormUtil.FindChildren(form, typeof(ViewArea));
            // ArrayFactory.ToArray turns the list into an array, and the cast only succeeds if
            // that array is a ViewArea[]; an object[] would throw InvalidCastException here.
            var viewAreas = (ViewArea[]) Basic.Memory.ArrayFactory.ToArray(children);
            return viewAreas;
        }
        #region menu items



        public class ExitMenuItem: EasyMenuItem
        {
            public ExitMenuItem():base("Exit"){}
            public override void Action(object sender, System.EventArgs e)
            {
                // Application.Exit ends the whole application, while ExitButton only closes the
                // form that contains it.
                System.Windows.Forms.Application.Exit();
            }
        }

        public class ProcessInfoMenuItem: EasyMenuItem
        {
            public ProcessInfoMenuItem():base("Process Info"){}
            public override void Action(object sender, System.EventArgs e)
            {
                // ProcessInfo is read when the item is clicked, so the box shows the process state
                // at that moment.
                new InfoBox(ProcessInfo, "Process Info");
            }
        }

        public class EnvironmentInfoMenuItem: EasyMenuItem
        {
            public EnvironmentInfoMenuItem():base("Environment Info"){}
            public override void Action(object sender, System.EventArgs e)
            {
                new InfoBox(EnvironmentInfo, "Environment Info");
            }
        }

        public class VersionMenuItem: EasyMenuItem
        {
            public VersionMenuItem():base("Version"){}
            public override void Action(object sender, System.EventArgs e)
            {
                // The prototype line appears only when IsProtoType is true, giving "Viewer
                // Prototype\n" + Version + "\n" + DotNet; otherwise the text starts with "Viewer "
                // followed directly by the version.
                MessageBox.Show("Viewer " + (VersionInfo.IsProtoType ? "Prototype\n" : "")
                    + VersionInfo.Version + "\n" + VersionInfo.DotNet, "Version");
            }
        }

        public class CaptureMenuItem: EasyMenuItem
        {
            public CaptureMenuItem():base("Capture"){}
            public override void Action(object sender, System.EventArgs e)
            {
                // The top owner of this menu item, not just its parent, is captured into a bitmap.
                Bitmap bm = GDIControl.Capture(FormUtil.GetTopOwner(this));
                Viewer viewer = new Viewer();
                // The viewer is initialised with a one-element array that holds only the captured
                // bitmap.
                viewer.Init(new Bitmap[] {bm});
                Form form = new EasyForm();
                form.Text = "Splash";
                form.TopMost = true;
                // Docking with Fill makes the viewer take up the whole client area of the 500 by
                // 500 form it is added to.
                viewer.Dock = System.Windows.Forms.DockStyle.Fill;
                form.Controls.Add(viewer);
                form.Size = new System.Drawing.Size(500, 500);
                // Show is not modal, so Action returns at once and the capture window stays open
                // beside the application.
                form.Show();
            }
        }

        public class SystemInfoMenuItem: EasyMenuItem
        {
            public SystemInfoMenuItem():base("System"){}
            public override void Action(object sender, System.EventArgs e)
            {
                // Despite its name, hwnd holds the desktop window's device context from GetDC,
                // which DpiX and DpiY take as their argument.
                System.IntPtr hwnd = PlatformUSER32.GetDC(PlatformUSER32.GetDesktopWindow());
                MessageBox.Show(Basic.Resources.Info
                    + Basic.Log.Msg.Format("Real dpiX:", PlatformGDI32.DpiX(hwnd))
                    + Basic.Log.Msg.Format("Real dpiY:", PlatformGDI32.DpiY(hwnd))
                    + Basic.Log.Msg.Format("UserDomainName", SystemInformation.UserDomainName)
                    + Basic.Log.Msg.Format("VirtualScreen", SystemInformation.VirtualScreen)
                    + Basic.Log.Msg.Format("WorkingArea", SystemInformation.WorkingArea)
                    + Basic.Log.Msg.Format("AllScreens", Screen.AllScreens)
                    + Basic.Log.Msg.Format("PrimaryScreen", Screen.PrimaryScreen),
                    "System Info");
            }
        }

        public class MIPToolsMenuItem: EasyMenuItem
        {
            public MIPToolsMenuItem():base("MIP Tools"){}
            public override void Action(object sender, System.EventArgs e)
            {
                // The type is looked up by name through the PluginManager, and an instance is
                // created only when a type is found; otherwise the click does nothing.
                System.Type type = Basic.PluginManager.GetType("ApplicationUtil", true);
                if(type != null) {
                    Basic.Utils.CreateInstance(type);
                }
            }


        }
		public class PrintMenuItem: EasyMenuItem
		{
			public PrintMenuItem():base("Print..."){}

			public override void Action(object sender, System.EventArgs e)
			{
				try 
				{
                    // GetMainMenu().GetForm() gives the form that owns this menu, and that form is
                    // what PrintTool receives.
                    Form form = GetMainMenu().GetForm();
					new PrintTool(form);
				}
				catch(System.Exception ex)
				{
					// Any exception from finding the form or building the PrintTool is logged at
					// Info level instead of escaping the click handler.
					Basic.Log.JLog.Info = ex;
				}
			}
		}
		#endregion
        #region buttons

        public class CacheEnableButton: EasyButton
        {
            public CacheEnableButton() : base ("Cache")
            {
                // Selected mirrors Cache.Enabled only at construction; later changes to
                // Cache.Enabled made elsewhere are not shown on the button.
                this.Selected = Cache.Enabled;
            }
            public override void Action(object sender, System.EventArgs e)
            {
                // The button toggled is the sender of the event, cast to EasyButton, and its new
                // state becomes the global flag.
                EasyButton b = (EasyButton) sender;
                b.Selected = !b.Selected;
                Cache.Enabled = b.Selected;
            }
        }

        public class TrashEnableButton: EasyButton
        {
            public TrashEnableButton() : base ("Trash")
            {
                this.Selected = Trash.Enabled;
            }
            public override void Action(object sender, System.EventArgs e)
            {
                EasyButton b = (EasyButton) sender;
                b.Selected = !b.Selected;
                Trash.Enabled = b.Selected;
                // Trash and Garbage are set together, so turning Trash off also turns Garbage off,
                // but a GarbageEnableButton's Selected is not updated to match.
                Garbage.Enabled = b.Selected;
            }
        }

        public class GarbageEnableButton: EasyButton
        {
            public GarbageEnableButton() : base ("Garbage")
            {
                this.Selected = Garbage.Enabled;
            }
            public override void Action(object sender, System.EventArgs e)
            {
                EasyButton b = (EasyButton) sender;
                b.Selected = !b.Selected;
                Garbage.Enabled = b.Selected;
            }
        }

        public class NopButton: EasyButton
        {
            public NopButton() : base ("...")
            {
            }
            /// <summary>
            /// Clicking this button runs no code.
            /// </summary>
            public override void Action(object sender, System.EventArgs e)
            {
            }
        }

        public class LogButton: EasyButton
        {
            public LogButton() : base ("Logging")
            {
                // Each button instance creates its own ToolTip to carry its hint text.
                ToolTip toolTip1 = new ToolTip();
                toolTip1.SetToolTip(this, "Start Logging");
            }
            public override void Action(object sender, System.EventArgs e)
            {
                // Each click creates a new LogTool.
                new LogTool();
            }
        }

        public class ExitButton: EasyButton
        {
            public ExitButton() : base ("Exit")
            {
                ToolTip toolTip1 = new ToolTip();
                toolTip1.SetToolTip(this, "Exit this apllication");
            }
            public override void Action(object sender, System.EventArgs e)
            {
                // Only the form that contains this button is closed.
                FindForm().Close();
            }
        }

        public class LutButton: EasyButton
        {
            public LutButton() : base ("GL Trafos")
            {
            }
            public override void Action(object sender, System.EventArgs e)
            {
                // The external utility method is chosen by the string name and is given the top
                // owner form; the other analyzer buttons below follow the same pattern with
                // different names.
                ExternalTools.MAPUtilInvoke("ShowLut", FormUtil.GetTopOwner(this));
            }
        }

        public class HistogramButton: EasyButton
        {
            public HistogramButton() : base ("Histogram")
            {
            }
            public override void Action(object sender, System.EventArgs e)
            {
                ExternalTools.MAPUtilInvoke("ShowHistogram", FormUtil.GetTopOwner(this));
            }
        }

        public class ImageAreaAnalyzerButton: EasyButton
        {
            public ImageAreaAnalyzerButton() : base ("Analyze ImageArea")
            {
            }
            public override void Action(object sender, System.EventArgs e)
            {
                ExternalTools.MAPUtilInvoke("ShowImageAreaAnalyzer", FormUtil.GetTopOwner(this));
            }
        }

        public class ControlAnalyzerButton: EasyButton
        {
            public ControlAnalyzerButton() : base ("Analyze Control")
            {
            }
            public override void Action(object sender, System.EventArgs e)
            {
                ExternalTools.MAPUtilInvoke("ShowControlAnalyzer", FormUtil.GetTopOwner(this));
            }
        }

        public class GfxButton: EasyButton
        {
            public GfxButton() : base ("Gfx ...")
            {
                ToolTip toolTip1 = new ToolTip();
                toolTip1.SetToolTip(this, "Create Gfx Annotations.\nOnly with internal interactions.");
            }
            public override void Action(object sender, System.EventArgs e)
            {
                // The Gfx dialog is handed the top owner so that it works on the whole window, not
                // only on the button's parent.
                new GfxDialog(FormUtil.GetTopOwner(this));
            }
        }
        public class IppPopupButton: EasyButton
        {
            public IppPopupButton() : base ("IPP")
            {
                ToolTip toolTip1 = new ToolTip();
                toolTip1.SetToolTip(this, IppWrapper.FullName);
            }
            public override void Action(object sender, System.EventArgs e)
            {
                try 
                {
                    // The button toggles its own Selected, and IppWrapper.Enabled is set to the
                    // same value, so the button state and the IPP switch change together.
                    this.Selected = !this.Selected;
                    IppWrapper.Enabled = this.Selected;
                    System.Windows.Forms.Form  form = this.FindForm();
                    // Once the switch has changed, every ImageArea on the form is rebuilt so its
                    // display reflects the new IPP setting; null entries in the list are skipped.
                    IList imageAreaList = FormUtil.FindChildren(form, typeof(ImageArea));
                    foreach(ImageArea imageArea in imageAreaList)
                    {
                        if (imageArea != null)
                        {
                            // The renderer is cleared before ReBuild, so the rebuild does not
                            // start from the renderer the area held before.
                            imageArea.ImageRenderer=null;
                            imageArea.ReBuild();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure is logged at Error level, and the toggle made before the failure
                    // stays in effect.
                    Basic.Log.JLog.Error = ex;
                }
            }
        }

        public class RepaintButton: EasyButton
        {
            public RepaintButton() : base ("Repaint")
            {
                ToolTip toolTip1 = new ToolTip();
                toolTip1.SetToolTip(this, "repaint viewer");
            }
            public override void Action(object sender, System.EventArgs e)
            {
                try 
                {
                    System.Windows.Forms.Form  form = this.FindForm();
                    IList imageAreaList = FormUtil.FindChildren(form, typeof(ImageArea));
                    // This is the same clear-and-rebuild loop as the IPP button, but it runs
                    // without changing any setting.
                    foreach(ImageArea imageArea in imageAreaList)
                    {
                        if (imageArea != null)
                        {
                            imageArea.ImageRenderer=null;
                            imageArea.ReBuild();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Basic.Log.JLog.Error = ex;
                }
            }
        }

        public class SnapshotPrintButton: EasyButton
        {
            public SnapshotPrintButton() : base ("Snapshot...")
            {
                ToolTip toolTip1 = new ToolTip();
                toolTip1.SetToolTip(this, "Print application snapshot");
            }
            public override void Action(object sender, System.EventArgs e)
            {
                System.Windows.Forms.Form  form = this.FindForm();
                // The same form is passed as both ControlPrintTool arguments, so the whole form is
                // both the source and the target of the snapshot.
                new ControlPrintTool(form, form);
            }
        }

        public class PrintButton: EasyButton
        {
            public PrintButton() : base ("Print ...")
            {
                ToolTip toolTip1 = new ToolTip();
                toolTip1.SetToolTip(this, "Print currently displayed images");
            }
            public override void Action(object sender, System.EventArgs e)
            {
                System.Windows.Forms.Form form = this.FindForm();
                IList viewerList = FormUtil.FindChildren(form, typeof(IViewer));
                // Each IViewer found is cast to Control, so an IViewer that is not a Control would
                // throw InvalidCastException here.
                foreach(System.Windows.Forms.Control viewer in viewerList)
                {
                    // A viewer qualifies only if it contains a ViewArea somewhere among its
                    // children.
                    System.Windows.Forms.Control viewArea = FormUtil.FindChild(viewer, typeof(ViewArea));
                    if (viewArea != null)
                    {
                        // The viewer must implement ICloneable; its clone, not the live viewer, is
                        // printed.
                        System.Windows.Forms.Control en = (System.Windows.Forms.Control)((System.ICloneable)viewer).Clone();
                        new ControlPrintTool(en);
                        // The clone is disposed as soon as the ControlPrintTool constructor
                        // returns, and the break means only the first qualifying viewer is
                        // printed.
                        en.Dispose();
                        break;
                    }
                }
            }
        }

        public class PrintTestButton: EasyButton
        {
            public PrintTestButton() : base ("Print ...")
            {
            }
            public override void Action(object sender, System.EventArgs e)
            {
                System.Windows.Forms.Form form = this.FindForm();
                // This does the same as PrintMenuItem but uses the button's own form and has no
                // try/catch, so any exception reaches the caller.
                new PrintTool(form);
            }
        }
        #endregion


    }

}
