/*
 * Shows a floating tool window whose controls write drawing settings straight into the static
 * GfxHandler: the model type to build next, line colour, fill colour, alpha, font, line width,
 * line style and default text. The window has two tabs, one with a caption label and a button per
 * construction type, the other with the property controls. Each nested control seeds itself from
 * GfxHandler when it is constructed and pushes the user's choice back on its Action, ValueChanged
 * or key event. The dialog keeps no settings of its own; GfxHandler is the shared state every
 * control reads and writes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;
using Zentevik.EvvaVex.Private.Viewing.Display.Interact;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Shutter;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
	/// <summary>
	/// Provides the GfxDialog.
	/// 
	///    gfx creation support
	///    color, width and line style selection support
	/// </summary>
	public class GfxDialog : EasyForm
	{
		/// <summary>
		/// Assigned in GfxPanel. The construction buttons do not read this field; they reach the
		/// same label by searching their parent panel with FormUtil.FindChild.
		/// </summary>
		private EasyLabel constructionLabel;
		/// <summary>
		/// Owner is set before InitControl and Show, so the window opens already owned by the given
		/// form. Show opens it modelessly, and TopMost is applied once it is visible so it stays
		/// above other windows.
		/// </summary>
		public GfxDialog(Form owner)
		{
			Owner = owner;
			InitControl();
			this.Show();
			TopMost = true;
		}

		#region init control
		/// <summary>
		/// Builds one TabControl filling the client area, with a "Gfx" page holding the
		/// construction panel and a "Properties" page holding the settings panel. ClientSize is set
		/// last, so the window opens at 240 by 440 whatever the panels would prefer.
		/// </summary>
		void InitControl()
		{
			Font = FontFactory.PreferredFont;
			Text = "Gfx Creation";
			TabControl tabControl;
			TabPage gfxPage;
			Control gfxPanel;
			TabPage propertyPage;
			Control propertyPanel; 

			tabControl = new TabControl();
			tabControl.Appearance = TabAppearance.Normal;
			tabControl.Dock = DockStyle.Fill;
			Controls.Add(tabControl);
			gfxPage = new TabPage("Gfx");
			gfxPanel = GfxPanel();
			gfxPanel.Dock = DockStyle.Fill;
			gfxPage.Controls.Add(gfxPanel);
			tabControl.Controls.Add(gfxPage);
			propertyPage = new TabPage("Properties");
			propertyPanel = PropertyPanel();
			propertyPanel.Dock = DockStyle.Fill;
			propertyPage.Controls.Add(propertyPanel);
			tabControl.Controls.Add(propertyPage);
			
			ClientSize = new Size(240, 440);
		}

		/// <summary>
		/// The GridLayout is attached to the panel before any child is added, and its PreferredSize
		/// is read only after all nineteen children (the label plus eighteen buttons) are in place.
		/// That way the returned size covers every button.
		/// </summary>
		Control GfxPanel()
		{
			Control panel;
			ILayoutManager layoutManager;

			panel = new BasicUIPanel();
			layoutManager = new GridLayout(panel, 0, 1, 2, 2);
			
			// The label is the panel's first child and its EasyLabel. Each button's Action locates
			// it by type rather than by name, so another EasyLabel added to this panel could
			// change which control gets the caption.
			constructionLabel = new EasyLabel("Select Contruction Type", ContentAlignment.MiddleCenter);
			panel.Controls.Add(constructionLabel);
			panel.Controls.Add(new GfxArrowButton());
			panel.Controls.Add(new GfxTestButton());
			panel.Controls.Add(new GfxSmileButton());
			panel.Controls.Add(new GfxRectangleButton());
			panel.Controls.Add(new GfxCrossButton());
			panel.Controls.Add(new GfxDistanceButton());
			panel.Controls.Add(new GfxAngleButton());
			panel.Controls.Add(new GfxEllipseButton());
			panel.Controls.Add(new GfxLineButton());
			panel.Controls.Add(new GfxMeasurementPointButton());
			panel.Controls.Add(new GfxPolygonButton());
			panel.Controls.Add(new GfxTriangleButton());
			panel.Controls.Add(new GfxTextBoxButton());
			panel.Controls.Add(new GfxTextArrowButton());
			panel.Controls.Add(new RectangularShutterButton());
			panel.Controls.Add(new EllipticalShutterButton());
			panel.Controls.Add(new PolygonalShutterButton());
			panel.Controls.Add(new TriangularShutterButton());
			
			panel.Size = layoutManager.PreferredSize;
			return panel;
		}

		/// <summary>
		/// The RelativeLayout is constructed with the panel and not kept anywhere else here. Each
		/// child is given a Tag string before being added; the colour button gets "PT" and every
		/// other control "U".
		/// </summary>
		Control PropertyPanel()
		{
			Control panel;

			panel = new BasicUIPanel();
			new RelativeLayout(panel, 2, 2);

			Button colorButton;
			Button fillColorButton;
			EasyLabel colorLabel;
			AlphaBar alphaBar;
			Button fontButton;
			LineWidthComboBox widthComboBox;
			LineStyleComboBox styleComboBox;
			EasyLabel textLabel;
			InitialTextBox initialTextBox;
			
			colorButton = new ColorButton();
			colorButton.Tag = "PT";
			panel.Controls.Add(colorButton);
			fillColorButton = new FillColorButton();
			fillColorButton.Tag = "U";
			panel.Controls.Add(fillColorButton);
			colorLabel = new EasyLabel(">>> Alpha >>>", ContentAlignment.MiddleCenter);
			colorLabel.Tag = "U";
			panel.Controls.Add(colorLabel);
			alphaBar = new AlphaBar();
			alphaBar.Tag = "U";
			panel.Controls.Add(alphaBar);

			fontButton = new FontButton();
			fontButton.Tag = "U";
			panel.Controls.Add(fontButton);
			widthComboBox = new LineWidthComboBox();
			widthComboBox.Tag = "U";
			panel.Controls.Add(widthComboBox);
			styleComboBox = new LineStyleComboBox();
			styleComboBox.Tag = "U";
			panel.Controls.Add(styleComboBox);
			textLabel = new EasyLabel("Default Text", ContentAlignment.MiddleCenter);
			textLabel.Tag = "U";
			panel.Controls.Add(textLabel);
			initialTextBox = new InitialTextBox();
			initialTextBox.Tag = "U";
			panel.Controls.Add(initialTextBox);
			
			return panel;
		}
		#endregion //init control

		#region GfxDialog Subclass
		/// <summary>
		/// The ValueChanged handler is hooked before the range and value are set. Maximum becomes
		/// 255 while the value is still 0, so no event fires then. Setting Value to 255 does fire,
		/// which writes 255 into GfxHandler.Alpha whenever this bar is built.
		/// </summary>
		class AlphaBar : TrackBar
		{
			public AlphaBar()
			{
				Orientation = System.Windows.Forms.Orientation.Horizontal;
				ValueChanged += new EventHandler(OnAlphaChanged);
				Minimum = 0;
				Maximum = 255;
				Value = 255;
				TickStyle = TickStyle.TopLeft;
				// With a range of 0 to 255, a frequency of 16 draws ticks at 0, 16, 32, up to 240,
				// and at the end.
				TickFrequency = 16;
			}

			/// <summary>
			/// Stores the slider position, 0 to 255, directly as GfxHandler.Alpha.
			/// </summary>
			void OnAlphaChanged(object sender, System.EventArgs e)
			{
				TrackBar trackBar = (TrackBar)sender;
				GfxHandler.Alpha = trackBar.Value;
			}
		}

		class ColorButton : EasyButton
		{
			public ColorButton()
				: base("Line Color")
			{

			}

			/// <summary>
			/// The dialog opens on the current line colour. Only OK writes the new colour back, so
			/// cancelling leaves GfxHandler.Color as it was.
			/// </summary>
			public override void Action(object sender, System.EventArgs e)
			{
				ColorDialog cd = new ColorDialog();
				
				cd.Color = GfxHandler.Color;
				if(cd.ShowDialog() == DialogResult.OK)
				{
					GfxHandler.Color = cd.Color;
				}
			}
		}

		class FillColorButton : EasyButton
		{
			public FillColorButton()
				: base("Fill Color")
			{

			}

			/// <summary>
			/// The dialog opens on the line colour, GfxHandler.Color, not on the current fill. OK
			/// stores the chosen colour as the fill. Cancel stores Color.Empty, so dismissing the
			/// dialog clears any fill that was set.
			/// </summary>
			public override void Action(object sender, System.EventArgs e)
			{
				ColorDialog cd = new ColorDialog();
				
				cd.Color = GfxHandler.Color;
				if(cd.ShowDialog() == DialogResult.OK)
				{
					GfxHandler.FillColor = cd.Color;					
				}
				else
				{
					GfxHandler.FillColor = Color.Empty;
				}
			}
		}

		class FontButton : EasyButton
		{
			public FontButton()
				: base("Font")
			{

			}

			/// <summary>
			/// The dialog result is not checked, so fd.Font is copied back on OK and on cancel
			/// alike; after a cancel it is the font the dialog was seeded with. The same font also
			/// becomes FontFactory's preferred name, size and style, and the button caption changes
			/// to the font name.
			/// </summary>
			public override void Action(object sender, System.EventArgs e)
			{
				FontDialog fd = new FontDialog();
				
				fd.Font = GfxHandler.Font;
				fd.ShowDialog();
				GfxHandler.Font = fd.Font;
				Basic.FontFactory.PreferredFontName = fd.Font.Name;
				// The cast truncates the point size, so a 10.5 pt font is stored as 10.
				Basic.FontFactory.PreferredFontSize = (int)fd.Font.SizeInPoints;
				Basic.FontFactory.PreferredFontStyle = fd.Font.Style;
				Text = Basic.FontFactory.PreferredFontName;
			}
		}

		/// <summary>
		/// Thirty entries; the number in each string equals its index, so "LineWidth 7" is at index
		/// 7. LineWidthComboBox relies on this to turn an index back into a width.
		/// </summary>
		private static string[] lineWidths = 
			{
				 "LineWidth 0", "LineWidth 1", "LineWidth 2", "LineWidth 3", "LineWidth 4",
				 "LineWidth 5", "LineWidth 6", "LineWidth 7", "LineWidth 8", "LineWidth 9",
				 "LineWidth 10", "LineWidth 11", "LineWidth 12", "LineWidth 13", "LineWidth 14",
				 "LineWidth 15", "LineWidth 16", "LineWidth 17", "LineWidth 18", "LineWidth 19",
				 "LineWidth 20", "LineWidth 21", "LineWidth 22", "LineWidth 23", "LineWidth 24",
				 "LineWidth 25", "LineWidth 26", "LineWidth 27", "LineWidth 28", "LineWidth 29"
			};
		class LineWidthComboBox : EasyComboBox
		{
			public LineWidthComboBox()
				:base(lineWidths)
			{
				// The index for the initial selection comes from Basic.Utils.Bound with 1 and 9
				// around the current width. Because entry i reads "LineWidth i", the preselected
				// entry shows whatever number that call returns.
				int lineWidth = Basic.Utils.Bound(1, (int)GfxHandler.LineWidth, 9);
				SelectedItem = lineWidths[lineWidth];
			}

			/// <summary>
			/// Finds the selected string by linear search and stores its position as the width. For
			/// example, picking "LineWidth 12" stops at i = 12 and sets GfxHandler.LineWidth to 12.
			/// A sender that is not a ComboBox, or an item that matches no entry, leaves the width
			/// unchanged.
			/// </summary>
			public override void Action(object sender, System.EventArgs e)
			{
				ComboBox comboBox = sender as ComboBox;
				if(comboBox != null)
				{
					object item = comboBox.SelectedItem;
					
					for(int i = 0; i < lineWidths.Length; i++)
					{
						if(lineWidths[i] == (string)item)
						{
							GfxHandler.LineWidth = i;
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Holds the names of five DashStyle values in a fixed order. LineStyleComboBox's switch
		/// maps positions 0 to 4 back to these same values, so reordering this array means
		/// reordering those cases too.
		/// </summary>
		private static string[] lineStyles = 
			{
				DashStyle.Solid.ToString(), DashStyle.Dash.ToString(), DashStyle.Dot.ToString(), 
				DashStyle.DashDotDot.ToString(), DashStyle.DashDot.ToString()
			};
		class LineStyleComboBox : EasyComboBox
		{
			public LineStyleComboBox()
				:base(lineStyles)
			{
				// Preselects by enum name, which matches an entry only when the current style is
				// one of the five listed.
				string lineStyle = GfxHandler.LineStyle.ToString();
				SelectedItem = lineStyle;
			}

			
			/// <summary>
			/// Finds the selected name's index, then maps that index to the DashStyle at the same
			/// position in lineStyles. For example, "DashDot" sits at index 4 and sets
			/// DashStyle.DashDot. The loop returns after the first match, and with no match nothing
			/// changes.
			/// </summary>
			public override void Action(object sender, EventArgs e)
			{
				ComboBox comboBox = sender as ComboBox;
				if(comboBox != null)
				{
					string item = (string)comboBox.SelectedItem;
					
					for(int i = 0; i < lineStyles.Length; i++)
					{
						if(lineStyles[i] == item)
						{
							switch(i)
							{
								case 0:
									GfxHandler.LineStyle = DashStyle.Solid;
									break;
								case 1:
									GfxHandler.LineStyle = DashStyle.Dash;
									break;
								case 2:
									GfxHandler.LineStyle = DashStyle.Dot;
									break;
								case 3:
									GfxHandler.LineStyle = DashStyle.DashDotDot;
									break;
								case 4:
									GfxHandler.LineStyle = DashStyle.DashDot;
									break;
								default:
									break;
							}
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts from GfxHandler.InitialText. After the base handler runs on each key release, it
		/// copies the entire box text back, so GfxHandler holds the text as of the last released
		/// key.
		/// </summary>
		class InitialTextBox : EasyRichTextBox
		{
			public InitialTextBox()
				:base(GfxHandler.InitialText)
			{		
			}

			protected override void OnKeyUp(KeyEventArgs e)
			{
				base.OnKeyUp(e);
				GfxHandler.InitialText = Text;
			}
		}

		class GfxArrowButton : EasyButton
		{
			public GfxArrowButton()
				:base("GfxArrow")
			{
			}

			/// <summary>
			/// Every construction button follows this pattern: store a model Type in
			/// GfxHandler.ConstructionType, then show that type's Name in the panel's label. For
			/// example, this button shows "GfxArrowModel". The cast assumes FindChild returns that
			/// label.
			/// </summary>
			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxArrowModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxTestButton : EasyButton
		{
			public GfxTestButton()
				:base("GfxTest")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				// Same pattern; selects GfxTestModel.
				GfxHandler.ConstructionType = typeof(GfxTestModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxSmileButton : EasyButton
		{
			public GfxSmileButton()
				:base("GfxSmile")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxSmileModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxRectangleButton : EasyButton
		{
			public GfxRectangleButton()
				:base("GfxRectangle")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				// Same pattern with GfxRectangleModel. Only the Type differs between these
				// buttons; the caption comes from Type.Name, not from the button text.
				GfxHandler.ConstructionType = typeof(GfxRectangleModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxCrossButton : EasyButton
		{
			public GfxCrossButton()
				:base("GfxCross")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxCrossModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxDistanceButton : EasyButton
		{
			public GfxDistanceButton()
				:base("GfxDistance")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxDistanceModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxAngleButton : EasyButton
		{
			public GfxAngleButton()
				:base("GfxAngle")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxAngleModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxEllipseButton : EasyButton
		{
			public GfxEllipseButton()
				:base("GfxEllipse")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxEllipseModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxLineButton : EasyButton
		{
			public GfxLineButton()
				:base("GfxLine")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxLineModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxMeasurementPointButton : EasyButton
		{
			public GfxMeasurementPointButton()
				:base("GfxMeasurementPoint")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				// Selects GfxMeasurementPointModel; the label then shows that type's full Name.
				GfxHandler.ConstructionType = typeof(GfxMeasurementPointModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxPolygonButton : EasyButton
		{
			public GfxPolygonButton()
				:base("GfxPolygon")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxPolygonModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxTriangleButton : EasyButton
		{
			public GfxTriangleButton()
				:base("GfxTriangle")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxTriangleModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxTextBoxButton : EasyButton
		{
			public GfxTextBoxButton()
				:base("GfxTextBox")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				// Selects GfxTextBoxModel. The text entered on the Properties tab is stored
				// separately in GfxHandler.InitialText.
				GfxHandler.ConstructionType = typeof(GfxTextBoxModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class GfxTextArrowButton : EasyButton
		{
			public GfxTextArrowButton()
				:base("GfxTextArrow")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(GfxTextArrowModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}

		class RectangularShutterButton : EasyButton
		{
			public RectangularShutterButton()
				:base("RectangularShutter")
			{
			}

			/// <summary>
			/// The shutter buttons use the same pattern with types from the Model.Shutter
			/// namespace. They go into the same GfxHandler.ConstructionType, so choosing a shutter
			/// replaces any graphic type chosen before.
			/// </summary>
			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(RectangularShutterModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class EllipticalShutterButton : EasyButton
		{
			public EllipticalShutterButton()
				:base("EllipticalShutter")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(EllipticalShutterModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class PolygonalShutterButton : EasyButton
		{
			public PolygonalShutterButton()
				:base("PolygonalShutter")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				GfxHandler.ConstructionType = typeof(PolygonalShutterModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		class TriangularShutterButton : EasyButton
		{
			public TriangularShutterButton()
				:base("TriangularShutter")
			{
			}

			public override void Action(object sender, System.EventArgs e)
			{
				// Selects TriangularShutterModel and updates the label like the other buttons.
				GfxHandler.ConstructionType = typeof(TriangularShutterModel);
				EasyLabel constructionLabel = (EasyLabel)FormUtil.FindChild(Parent, typeof(EasyLabel));
				constructionLabel.Text = GfxHandler.ConstructionType.Name;
			}
		}
		#endregion //GfxDialog Subclass
	}
}
