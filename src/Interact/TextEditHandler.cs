/*
 * Edits the text of the selected graphics object on KeyDown events. GetGfxTarget finds the first
 * selected object by a depth-first search of the view's graphics tree. HandleEvent then appends a
 * character or newline to it, or deletes the object. Objects that are not IText can only be
 * deleted, with Backspace. Other event names are ignored and reported as unhandled.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System;
    using System.Windows.Forms;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

	/// <summary>Handle key events by editing text gfx objects.
	/// </summary>
	public class TextEditHandler : ViewAreaUIHandler
	{
		public override bool HandleEvent(System.Reflection.EventInfo info, EventArgs args)
		{
			bool handled = false;
			if(info.Name=="KeyDown")
			{
				KeyEventArgs keyArgs = args as KeyEventArgs;
				IGfxGenericModel gfx = this.GetGfxTarget();

				if(gfx!=null)
				{
					if(gfx is IText)
					{
						string text = (gfx as IText).Text;
						// Backspace on a null or empty text removes the whole object instead of
						// editing it.
						if(keyArgs.KeyCode==Keys.Back 
							&& (text==null || text.Length==0))
						{
							gfx.Dispose();
						}
						else
						{
							if(keyArgs.KeyCode == Keys.Return)
							{
								(gfx as IText).Text = text + "\n";
							}
							else
							{
								int c = Utils.ToAscii(keyArgs);
								text = AddChar(text, c);
								(gfx as IText).Text = text;
							}
						}
					}
					else if(keyArgs.KeyCode==Keys.Back)
					{
						gfx.Dispose();
					}
					// The key counts as handled whenever a selected target exists, even if AddChar
					// ignored the character.
					handled = true;
					keyArgs.Handled = true;
				}
			}

			return handled;
		}

		/*
		**	Recursively descend an Gfx structure and look for a selected Gfx object.
		*/
		private IGfxGenericModel GetSelected(object aGfx)
		{
			// Returns the first selected object in pre-order. A container is searched through each
			// named subtree in Names order. A plain object is returned if it is selected itself;
			// otherwise its children are searched in index order. Null input yields null.
			IGfxGenericModel result = null;
			if(aGfx is IGfxModel)
			{
				// Go deeper into possibly many trees
				IGfxModel gfx = (IGfxModel) aGfx;
				string [] name = gfx.Names;
				for(int k=0;name!=null && k<name.Length;k++)
				{
					string n = name[k];
					IGfxGenericModel g = gfx[n];
					result = GetSelected(g);
					if (result!=null)
						break;
				}
			}
			else
			{
				IGfxGenericModel g = (IGfxGenericModel) aGfx;
				if (g!=null)
				{
					if(g.Selected)
					{
						result = g;
					}
					if(result==null)
					{
						// Check subranches
						int n = g.ChildCount;
						for(int i=0;i<n;i++)
						{
							IGfxGenericModel child = g.Children[i];
							result = GetSelected(child);
							if(result!=null)
								break;
						}
					}
				}
			}
			return result;
		}

		private IGfxGenericModel GetGfxTarget()
		{
			IGfxGenericModel result = null;
			// A target is only looked for when both an image model and a view area are present;
			// otherwise null is returned.
			if(this.GetImageModel(null)!=null)
			{
				if(this.ViewArea!=null)
				{
					IGfxModel gfx = this.GetGfx(null);
					result = GetSelected(gfx);
				}
			}
			return result;
		}

	
		/// <summary>
		/// Codes below 32 are ignored except 8, which trims one trailing character: "ab" with 8
		/// gives "a", with 65 gives "abA".
		/// </summary>
		private string AddChar(string text,int c)
		{
			// HUMAN INTERFACE
			// Backspace and remove the last character
			// Other than that, text editing is not supported at the moment
			if(c < 32 && c!=8)
				return text;

			if (text==null)
				text = "";

			if(c==8)
			{
				if(text.Length>0)
					text = text.Substring(0,text.Length-1);
			}
			else
			{
				char [] ch = {(char)c};
				text += new string(ch);
			}
			return text;
		}

	}
}
