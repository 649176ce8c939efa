/*
 * Places a supplied tree view in the center of a border layout, with a row of three buttons below
 * it. Each button finds the tree view by searching up from itself to the enclosing TreeViewPanel
 * and then down for a TreeView control. "Expand" opens one more level per click, "Expand All"
 * opens every node, and "Collapse" closes them all.
 */
using System.Resources;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
	/// <summary>Simple tree view panel with bells and whistles</summary>
	#region

	public class TreeViewPanel
		: BasicUIPanel
	{
		/// <summary>
		/// TreeViewPanel
		/// </summary>
		/// <param name="treeView">Tree view shown in the center of the panel</param>
		public TreeViewPanel(TreeView treeView) {
			InitControl();
			// The Tag strings "CENTER" and "SOUTH" name the border-layout region each child goes
			// in.
			treeView.Tag = "CENTER";
			Controls.Add(treeView);
		}

		private void InitControl() {
			new BorderLayout(this, 2, 2);

			BackColor					= MIPColors.PANEL_BACKGROUND;

			Control	controlPanel		= SouthButtonPanel();
			controlPanel.Tag			= "SOUTH";
			Controls.Add(controlPanel);
		}

		#region SouthButtonPanel

		/// <summary>Panel with the expand and collapse buttons</summary>
		private Control SouthButtonPanel()
		{
			Panel controls						= new BasicUIPanel();
			FlowLayout fl						= new FlowLayout(controls, 0, 2, 2);

			controls.Controls.Add(new ExpandButton());
			controls.Controls.Add(new ExpandAllButton());
			controls.Controls.Add(new CollapseButton());

			// Sizing the button panel to the flow layout's preferred size gives the south region
			// the buttons' height.
			controls.ClientSize					= fl.PreferredSize;
			return controls;
		}

		#endregion

		#region Helpers
		/// <summary>
		/// A collapsed node is only expanded; an already expanded node passes the call on to each
		/// child. Example: with a collapsed root, the first click opens the root and the second
		/// opens its children.
		/// </summary>
		private static void Expand(TreeNode treeNode) {
			if (!treeNode.IsExpanded) {
				treeNode.Expand();
			}
			else {
				TreeNodeCollection children		= treeNode.Nodes;
				if ((children != null) && (children.Count > 0)) {
					foreach (TreeNode child in children) {
						Expand(child);
					}
				}
			}
		}

		#endregion
		#region class ExpandButton
		private class ExpandButton
			: EasyButton
		{
			public ExpandButton()
				: base("Expand") {
			}
			public override void Action(object sender, System.EventArgs e) {
				Cursor old = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				
				Panel tvPanel					= (Panel) Forms.FormUtil.FindParent(this, typeof(TreeViewPanel));
				TreeView treeView				= (TreeView) Forms.FormUtil.FindChild(tvPanel, typeof(TreeView));
				// Redrawing is suspended while many nodes change, then resumed by EndUpdate.
				treeView.BeginUpdate();

				TreeNodeCollection rootNodes	= treeView.Nodes;
				if ((rootNodes != null) && (rootNodes.Count > 0)) {
					foreach (TreeNode root in rootNodes) {
						Expand(root);
					}
				}
				treeView.EndUpdate();

				// Restores whatever cursor was showing before the wait cursor.
				Cursor.Current = old;
			}
		}


		#endregion
		#region class ExpandAllButton
		private class ExpandAllButton
			: EasyButton
		{
			public ExpandAllButton()
				: base("Expand All") {
			}
			public override void Action(object sender, System.EventArgs e) {
				Cursor old = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				
				Panel tvPanel					= (Panel) Forms.FormUtil.FindParent(this, typeof(TreeViewPanel));
				TreeView treeView				= (TreeView) Forms.FormUtil.FindChild(tvPanel, typeof(TreeView));
				treeView.BeginUpdate();
				treeView.ExpandAll();
				treeView.EndUpdate();

				Cursor.Current = old;
			}
		}

		#endregion
		#region class CollapseButton
		private class CollapseButton
			: EasyButton
		{
			public CollapseButton()
				: base("Collapse") {
			}
			/// <summary>
			/// Unlike the expand buttons, this sets no wait cursor and does not suspend redrawing.
			/// </summary>
			public override void Action(object sender, System.EventArgs e) {
				Panel tvPanel					= (Panel) Forms.FormUtil.FindParent(this, typeof(TreeViewPanel));
				TreeView treeView				= (TreeView) Forms.FormUtil.FindChild(tvPanel, typeof(TreeView));
				treeView.CollapseAll();
			}
		}

		#endregion
	}
	#endregion
}
