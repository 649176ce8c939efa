/*
 * Holds the rendering settings of one visual as plain get/set properties. Setters only store the
 * value: nothing is validated and no change notification is raised, so editing a visual already
 * passed to SceneModel.AddVisual does not reach that model's NotifyChange.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Scene
{
    public class Visual : IVisual
    {
        private VisualType type = VisualType.None;
        /// <summary>
        /// NaN marks opacity and threshold as unset; test with double.IsNaN, because NaN compares
        /// unequal even to itself.
        /// </summary>
        private double opacity = double.NaN;
        private double threshold = double.NaN;
        /// <summary>
        /// Color.Empty, not black, marks that no color was chosen; check it with IsEmpty.
        /// </summary>
        private Color color = Color.Empty;
        /// <summary>
        /// These references start null and are stored as the same reference that is passed in, not
        /// as a copy.
        /// </summary>
        private SampledFunction opacityMap = null;
        private SampledFunction intensityMap = null;
        private ColorScale colorMap = null;
        private Illumination illumination = null;
        private VolumeMask mask = null;
        private Cut cut = null;
        private Mesh mesh = null;
        private bool overlaid = false;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value.
        /// </summary>
        private InterpolationMode interpolationMode;

        /// <summary>
        /// All state comes from the field initializers above.
        /// </summary>
        public Visual()
        {
        }

        public VisualType Type
        {
            get { return type; }
            set { type = value; }
        }

        public double Threshold
        {
            get { return threshold; }
            set { threshold = value; }
        }

        public SampledFunction OpacityMap
        {
            get { return opacityMap; }
            set { opacityMap = value; }
        }

        public SampledFunction IntensityMap
        {
            get { return intensityMap; }
            set { intensityMap = value; }
        }

        public ColorScale ColorMap
        {
            get { return colorMap; }
            set { colorMap = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public Illumination Illumination
        {
            get { return illumination; }
            set { illumination = value; }
        }

        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        public bool Overlaid
        {
            get { return overlaid; }
            set { overlaid = value; }
        }

        public VolumeMask VolumeMask
        {
            get { return mask; }
            set { mask = value; }
        }

        public Cut Cut
        {
            get { return cut; }
            set { cut = value; }
        }

        public Mesh Mesh
        {
            get { return mesh; }
            set { mesh = value; }
        }

        public InterpolationMode InterpolationMode
        {
            get { return interpolationMode; }
            set { interpolationMode = value; }
        }
    }
}
