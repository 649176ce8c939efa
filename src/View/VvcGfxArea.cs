/*
 * Draws the overlaid mesh visuals of a presentation's scene as a transparent layer, using a render
 * pipe made of a graphics renderer followed by a blit renderer, with Direct3D or software
 * renderers chosen by view mode. Print creates one pipeline when it is first needed and keeps it,
 * then initializes and composes it again on every later print. Pick builds a separate software
 * pipeline for each call and disposes it afterwards. Changing ViewMode disposes the kept pipeline,
 * while changing RenderContext only marks it invalid. InitPipeline throws unless ImageModel has
 * been set first.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.D3d;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View
{
public class VvcGfxArea : TransparentLayer, IPrintInfo
{
private IImageModel imageModel;
private IPresentationModel presentationModel;
private Matrix3D displacementMatrix;
private RenderPipe pipeLine;
private string renderContext;
ViewMode viewMode = ViewMode.Software;

public VvcGfxArea()
: this(ViewMode.Software)
{
}

public VvcGfxArea(ViewMode mode)
{
viewMode = mode;
}

public override void Print(RenderEventArgs ev, Color background)
{
if (HasOverlaidMeshes(PresentationModel))
{
if (IsOnScreen())
{
// The pipeline is created only when the layer is on screen and the event's view mode equals this
// layer's mode. It is then reused until ViewMode changes or the layer is disposed.
if (ViewMode.EqualsMode(ev.ViewMode))
{
if (pipeLine == null)
{
pipeLine = CreatePipeline(renderContext, ViewMode);
pipeLine.Access();
}
}
}

// If (re-)creation of the pipeline was successfull it is Composed.
if (pipeLine != null)
{
// An existing pipeline is composed even when the on-screen or mode checks above fail on this
// print.
ComposePipeline(pipeLine, Size, ev);
}
}
}

public virtual Point3F Pick(PointF imagePoint)
{
Point3F p = Point3F.Undefined;

if (HasOverlaidMeshes(PresentationModel))
{
// Picking builds its own software pipeline, so the kept display pipeline is left untouched. The
// finally block releases it even when Pick throws.
RenderPipe pipeLine = CreatePipeline(RenderContext, ViewMode.Software);
pipeLine.Access();
try
{
InitPipeline(pipeLine, Size);

BaseVvcGfxRenderer r = pipeLine.Renderers[pipeLine.Renderers.Count - 1] as BaseVvcGfxRenderer;
p = r.Pick(imagePoint);
}
finally
{
pipeLine.DeAccess();
pipeLine.Dispose();
}
}

return p;
}

public bool NeedsGraphics
{
get { return false; }
}

public bool NeedsRendering
{
// ViewArea.Print skips any layer whose NeedsRendering is false, so a scene without overlaid meshes
// is never printed.
get { return HasOverlaidMeshes(PresentationModel); }
}

#region Properties

public virtual IImageModel ImageModel
{
get { return imageModel; }
set { imageModel = value; }
}

public IPresentationModel PresentationModel
{
get { return presentationModel; }
set
{
if (!ReferenceEquals(presentationModel, value))
{
presentationModel = value;
}
}
}

/// <summary>
/// Pipeline context.
/// </summary>
public string RenderContext
{
get
{
// if "anonymous" use the viewer's name
if (renderContext == null)
{
// With no context set, the parent viewer's name is returned but not stored, so the result follows
// the current parent. With no viewer, the getter returns null.
IViewer viewer = ParentViewer;
if (viewer != null)
{
return viewer.Name;
}
}

return renderContext;
}

set
{
if (!Compare.Equals(renderContext, value))
{
renderContext = value;

if (pipeLine != null)
{
// A new context only marks the existing pipeline as invalid; Print keeps using the same instance.
pipeLine.Valid = false;
}
}
}
}

/// <summary>
/// View mode.
/// </summary>
internal ViewMode ViewMode
{
get { return viewMode; }
set
{
if (!viewMode.Equals(value))
{
viewMode = value;

if (pipeLine != null)
{
// The pipeline was built with the old mode's renderers, so it is dropped and the next eligible
// Print creates a new one.
pipeLine.DeAccess();
pipeLine.Dispose();
pipeLine = null;
}
}
}
}

/// <summary>
/// Parent view area.
/// </summary>
protected BasicViewArea ViewArea
{
get { return Parent as BasicViewArea; }
}

/// <summary>
/// Can be null or ViewerControl.
/// </summary>
protected IViewer ParentViewer
{
get { return FormUtil.FindParent(this, typeof(IViewer)) as IViewer; }
}

#endregion Properties

#region IDisposable Member

protected override void Dispose(bool disposing)
{
if (!IsDisposed)
{
if (disposing)
{
ImageModel = null;
PresentationModel = null;

if (pipeLine != null)
{
pipeLine.DeAccess();
pipeLine.Dispose();
pipeLine = null;
}
}
}

base.Dispose(disposing);
}

#endregion IDisposable Member

#region IPrintInfo Members

public Matrix3D DisplacementMatrix
{
get { return displacementMatrix; }
set { displacementMatrix = value; }
}

#endregion IPrintInfo Members

private RenderPipe CreatePipeline(string context, ViewMode viewMode)
{
// Create functors.
IRenderer gfxRenderer;

System.Collections.Generic.IList<IRenderer> renderers = new System.Collections.Generic.List<IRenderer>();

// For a mode that is neither Direct3D nor software, the list stays empty and the pipe is built
// with a null aggregate.
if (viewMode.IsDirect3D)
{
gfxRenderer = new D3dVvcGfxRenderer(true);
gfxRenderer.CacheEnabled = true;

renderers.Add(gfxRenderer);
renderers.Add(new D3dBlitRenderer());
}
else if (viewMode.IsSoftware)
{
gfxRenderer = new VvcGfxRenderer();
gfxRenderer.CacheEnabled = true;

renderers.Add(gfxRenderer);
renderers.Add(new BlitRenderer());
}

// Aggregate functors into one functor of type AbstractFunctor, but
// expose pipeline as "basic" IRenderer interfaces
AbstractRenderer aggregatedRenderers = null;

//  The renderlist contains AbstractRenderers only.
for (int i = 0, count = renderers.Count; i < count; ++i)
{
AbstractRenderer r = renderers[i] as AbstractRenderer;
if (aggregatedRenderers == null)
{
aggregatedRenderers = r;
}
else
{
// The + operator chains the renderers in list order, so the graphics renderer comes before the
// blit renderer.
aggregatedRenderers = aggregatedRenderers + r;
}
}

return new RenderPipe(aggregatedRenderers);
}

private void InitPipeline(RenderPipe pipeLine, Size outputSize)
{
if (imageModel == null)
{
throw new InvalidOperationException("ImageModel == null");
}

pipeLine.In = imageModel;
pipeLine.ImageTypeIn = imageModel.ImageType;
pipeLine.ImageTypeOut = ImageType.IntARGB;
pipeLine.Size = outputSize; // Also implies Valid = false at RenderPipe.

// PresentationModel.Scene is read here, so a presentation model must be set. Print and Pick reach
// this point only after HasOverlaidMeshes has found one.
object[] functorInit = new object[]
{
BackColor, // Required by BaseVvcGfxRenderer::Initialize
PresentationModel.Scene, // Required by BaseVvcGfxRenderer::Initialize
DisplacementMatrix, // Required by BaseVvcGfxRenderer::Initialize
ViewArea, // To relate renderer to viewarea
};

// The viewport is shifted by half a pixel. For a 512 by 512 output it spans -0.5 to 511.5 on each
// axis, so pixel centres fall on whole coordinates.
RectangleF absoluteViewPort = new RectangleF(
-0.5f, -0.5f,
outputSize.Width, outputSize.Height
);

pipeLine.Init(functorInit, new Matrix2D(), absoluteViewPort);
}

/// <summary>
/// Compose the pipeline.
/// Invokes initializes pipeline and also composes if not composed.
/// </summary>
/// <param name="pipeLine">Pipeline to (gfx) compose.</param>
/// <param name="outputSize">Size of viewing area/window.</param>
/// <param name="ev">Optional RenderEventArgs. Can be <c>null</c>.</param>
private void ComposePipeline(RenderPipe pipeLine, Size outputSize, RenderEventArgs ev)
{
// Locking on the layer serializes initialization and composition of the pipeline. Initialization
// runs on every call; composition is skipped once the pipe reports it is composed.
lock (this)
{
InitPipeline(pipeLine, outputSize);

if (!pipeLine.IsComposed())
{
if (ev != null)
{
pipeLine.Compose(ev);
}
else
{
pipeLine.Compose();
}
}
}
}

private bool HasOverlaidMeshes(IPresentationModel pModel)
{
bool meshes = false;

if (pModel != null)
{
ISceneModel scene = pModel.Scene;

if (scene != null && scene.Visuals != null)
{
foreach (IVisual v in scene.Visuals)
{
// Only model visuals that are overlaid and carry a mesh count, and the scan stops at the first one
// found.
if (v.Type == VisualType.Model && v.Overlaid && v.Mesh != null)
{
meshes = true;
break;
}
}
}
}

return meshes;
}
}
}
