/*
 * Carries the per-render settings that RenderFactory and the renderers read: display models
 * (transformation, LUTs, filter, mixing, blending, scene), per-pixel options, calibration values,
 * target grid, background colour and output mode. It is a plain property bag whose setters store
 * values without checks. Only Transformation substitutes a default when unset.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Render {

    public sealed class RenderHints : ICloneable {
        private GrayPixelDepth grayDepth;
        private MinimumGrayPixelDepth minimumGrayDepth;
        private PixelShift pixelShift;

        private ITransformationModel transformation;
        private ILutModel lut;
        private IModalityLutModel modalityLut;
        private IFilterModel filter;
        private IMixingModel mixing;
        private IBlendModel blending;
        private SampledFunction function;
        private GammaCorrection gammaCorrection;
        private float pixelWidth;
        /// <summary>
        /// Starts at 1, the neutral ratio, while pixelWidth starts at 0.
        /// </summary>
        private float pixelSizeRatio = 1f;

        private Quality quality;

        private Color backColor = Color.Gray;
        /// <summary>
        /// Defaults: grey background, software output, an empty node id and no cookie.
        /// </summary>
        private ViewMode viewMode = ViewMode.Software;
        private Guid nodeId = Guid.Empty;
        /// <summary>
        /// Opaque object handed unchanged to every pipeline plugin by RenderFactory.
        /// </summary>
        private object pipelineCookie;

        private ISceneModel scene;
        private SceneFrameRate sceneFrameRate;

        private IGrid target;
        private Matrix3D displacementMatrix;


        /// <summary>
        /// Quality starts at High instead of the enum's default value.
        /// </summary>
        public RenderHints() {
            RenderQuality = Quality.High;
        }

        /// <summary>
        /// RenderFactory passes this to DxDevice.GetDevice to find the Direct3D device; an empty id
        /// may find none, which forces software stages.
        /// </summary>
        public Guid NodeId {
            get { return nodeId; }
            set { nodeId = value; }
        }

        public IGrid Target
        {
            get { return target;  }
            set { target = value;  }
        }

        public Color BackColor {
            get { return backColor; }
            set { backColor = value; }
        }

        public object PipelineCookie {
            get { return pipelineCookie; }
            set { pipelineCookie = value; }
        }

        public Quality RenderQuality {
            get { return quality; }
            set { quality = value; }
        }

        public ViewMode ViewMode {
            get { return viewMode; }
            set { viewMode = value; }
        }

        /// <summary>
        /// Never returns null: an unset or null-assigned transformation reads back as
        /// TransformationModel.Default, which is then stored.
        /// </summary>
        public ITransformationModel Transformation {
            get {
                if (transformation == null) {
                    transformation = TransformationModel.Default;
                }
                return transformation;
            }
            set { transformation = value; }
        }

        public ILutModel Lut {
            get { return lut; }
            set { lut = value; }
        }

        public IModalityLutModel ModalityLut {
            get { return modalityLut; }
            set { modalityLut = value; }
        }


        /// <summary>
        /// RenderFactory adds a filter stage only when this is non-null and not empty; Mixing and
        /// Blending follow the same rule.
        /// </summary>
        public IFilterModel Filter {
            get { return filter; }
            set { filter = value; }
        }

        public IMixingModel Mixing {
            get { return mixing; }
            set { mixing = value; }
        }

        public IBlendModel Blending {
            get { return blending; }
            set { blending = value; }
        }

        /// <summary>
        /// Any non-null value adds a function stage; MinimumProcessingGrayDepth and PixelShift
        /// likewise add their own stages.
        /// </summary>
        public SampledFunction PixelFunction {
            get { return function; }
            set { function = value; }
        }

        public GammaCorrection GammaCorrection {
            get { return gammaCorrection; }
            set { gammaCorrection = value; }
        }

        public PixelShift PixelShift {
            get { return pixelShift; }
            set { pixelShift = value; }
        }

        public GrayPixelDepth RasterGrayDepth {
            get { return grayDepth; }
            set { grayDepth = value; }
        }

        public MinimumGrayPixelDepth MinimumProcessingGrayDepth {
            get { return minimumGrayDepth; }
            set { minimumGrayDepth = value; }
        }

        public float PixelWidth {
            get { return pixelWidth; }
            set { pixelWidth = value; }
        }

        public float PixelSizeRatio {
            get { return pixelSizeRatio; }
            set { pixelSizeRatio = value; }
        }

        /// <summary>
        /// A non-null, non-empty scene selects a scene source stage ahead of mixing or single-image
        /// rendering.
        /// </summary>
        public ISceneModel Scene {
            get { return scene; }
            set { scene = value; }
        }

        public SceneFrameRate SceneFrameRate {
            get { return sceneFrameRate; }
            set { sceneFrameRate = value; }
        }

        public Matrix3D DisplacementMatrix
        {
            get { return displacementMatrix; }
            set { displacementMatrix = value; }
        }

        /// <summary>
        /// Shallow copy: the clone shares every model, function and matrix reference with the
        /// original, so changing a shared model affects both.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }

        public override string ToString() {
            return ObjectInfo.ToString(this);
        }

    }

}
