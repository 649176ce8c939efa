// Plain stand-in for the platform's application class ApplicationUtil (global namespace), which the
// viewer's Tools > MIP Tools creates by name: the application that hosts the display. There is no
// host application here: the constructor only opens an empty "MIP Tools" window.
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;

/// <summary>
/// The hosting application: here only its "MIP Tools" window.
/// </summary>
public class ApplicationUtil
{
	public ApplicationUtil()
	{
		EasyForm window = new EasyForm();
		window.Text = "MIP Tools";
		window.ClientSize = new Size(320, 80);
		EasyLabel label = new EasyLabel("No host application: no MIP tools here.");
		label.Dock = System.Windows.Forms.DockStyle.Fill;
		window.Controls.Add(label);
		window.Show();
	}
}
