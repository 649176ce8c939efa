/*
 * Shows the presentation model's shutter graphics as a graphics area. HasGraphics and
 * CreateRenderer apply the same test, so graphics are reported and a renderer built only when the
 * presentation has a visible shutter model. PsChanged invalidates the renderer when a presentation
 * change names the shutters aspect or when the area notifies itself. Any other sender is only
 * logged.
 */
using System;

using Zentevik.EvvaVex.Private.Viewing.Display.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View
{
    public class ShutterArea : GfxArea
    {
        public override bool HasGraphics
        {
            get 
            {
                IGfxModel gfxModel = null;
                if (PresentationModel != null)
                {
                    gfxModel = PresentationModel.Shutters;
                }
                
                bool hasGraphics = gfxModel != null && gfxModel.Visible;
                
                return hasGraphics;
            }
        }

        protected override void PsChanged(object sender, object arg)
        {
            if (sender is IPresentationModel)
            {
                // An argument that is not AspectArgs counts as empty, so such a presentation
                // change never invalidates the renderer.
                AspectArgs aspectArgs = arg is AspectArgs ? (AspectArgs)arg : AspectArgs.Empty;
                if (aspectArgs.Contains(AspectArgs.SHUTTERS))
                {
                    InvalidateRenderer();
                }
            }
            else if (object.ReferenceEquals(sender, this))
            {
                InvalidateRenderer();
            }
            else
            {
                JLog.Info = sender;
            }
        }

        protected override GfxRenderer CreateRenderer()
        {
            // Stays null when there is no presentation, or when its shutters are missing or
            // hidden.
            GfxRenderer gfxRenderer = null;
            if (PresentationModel != null)
            {
                IGfxModel gfxModel = PresentationModel.Shutters;
                if (gfxModel != null && gfxModel.Visible)
                {
                    gfxRenderer = new GfxRenderer(gfxModel);
                }
            }
            return gfxRenderer;
        }
    }
}
