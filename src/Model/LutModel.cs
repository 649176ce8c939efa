/*
 * Holds the display settings that turn intensities in the unit range into output values: contrast
 * and brightness, window width and center, black and white levels, inversion, white suppression,
 * level detection, contrast stretching, histogram equalisation and a color scale. The setters call
 * NotifyChange, whose override discards the cached LutFunction, and the LutFunction getter
 * rebuilds it on the next read by merging the enabled fixed functions, the post functions, the
 * contrast-brightness function and the pre functions in that order. Contrast stretch is a small
 * state machine held in a struct: TriggerContrastStretch arms a one-shot request, and the
 * AppliedContrastStretchValues setter completes it by writing the computed values back into
 * contrast and brightness. DeepClone gives a copy its own color scale and functions, and Dispose
 * releases them.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
    using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

    public class LutModel : AbstractModel, ILutModel
    {
        /// <summary>
        /// Shared by every LutModel: these two fixed sampled functions are created once and merged
        /// into each instance's LutFunction whenever invert or white suppress is on.
        /// </summary>
        private static readonly SampledFunction INVERT = new InvertFunction();
        private static readonly SampledFunction WHITE_SUPPRESS = new WhiteSuppressFunction();

        private const float NEAR_ZERO = 1.0e-5f;     // different from the much smaller LUT precision
        private const float MAX_WIDTH = 100000f;     // a bit arbitrary ( diagnostic workstation can't handle the 'remap widths' required for very very large intensity ranges )

        /* A lutmodel defines how to apply a
         *  - colorscale
         *  - invert
         *  - blacklevel whitelevel
         *  - levelDetect range
         *  - contrast brightness
         *  LUT function which is the actual function used in viewing pipeline,
         *  - after this follow a sequence of
         *      LUT functions that arise from extra
         *      preprocessing stages, like applying a CSPS-slice-plane-sensitive-function
         *      maximum intensity projections etcetera.
         */

        private ColorScale colorScale;
        private bool invert;
        private bool whiteSuppress;
        private bool applyHistogramEqualize;
        /// <summary>
        /// CSSettings is a mutable struct held in a non-readonly field, so statements such as
        /// contrastStretch.Triggered = false change this field in place; copying it into a local or
        /// marking the field readonly would make those writes land on a copy and be lost.
        /// </summary>
        private CSSettings contrastStretch = CSSettings.Empty;
        private bool levelDetect;
        private Color levelDetectColor;
        /// <summary> Set to true makes levelDetectColor translucent instead of fully opaque. </summary>
        private bool levelDetectTranslucent = true;

        #region AppliedContrastStretchValues

        /// <summary> For internal purposes  only. </summary>
        public virtual float[] AppliedContrastStretchValues
        {
            get
            {
                return contrastStretch.Values;
            }
            // Values are always stored, but they only complete a pending trigger. The flags are
            // cleared first so a new TriggerContrastStretch can arm again, and contrast and
            // brightness are only overwritten when values actually arrived: Values[0] becomes
            // Contrast and Values[1] Brightness, so a non-null array needs at least two entries.
            // When no trigger is pending, the values are kept without any notification.
            set
            {
                contrastStretch.Values = value;
                if (contrastStretch.Triggered)
                {
                    contrastStretch.Triggered = false;   // finished; new trigger can come
                    contrastStretch.Continuous = false;  // cannot be both and operation is only once
                    if (contrastStretch.Values != null)  // because during triggering operation ImageModel could loose. 
                        ConsolidateContrastStretchValues(contrastStretch.Propagate);
                }
            }
        }

        protected virtual void ConsolidateContrastStretchValues(Propagate propagate)
        {
            // State is set to Ignore around the two writes and back to Enabled afterwards; the
            // Contrast and Brightness setters still run NotifyChange, whose override clears the
            // cached LUT whatever the notifier state.
            State = NotifierState.Ignore;
            Contrast = contrastStretch.Values[0];
            Brightness = contrastStretch.Values[1];
            State = NotifierState.Enabled;
        }
        #endregion

        /// <summary>
        /// Chosen by TriggerContrastStretch: Off when not propagating to the resource, On when
        /// propagating, IgnoreModality when propagating with the modality ignored.
        /// </summary>
        protected enum Propagate { Off, On, IgnoreModality }

        /// <summary>
        /// Returns a new instance on each read, so a caller may change it without affecting other
        /// users of Default.
        /// </summary>
        public static LutModel Default
        {
            get
            {
                return new LutModel();
            }
        }

        #region CSSettings
        /// <summary>
        /// Continuous is the standing contrast-stretch mode, Triggered a one-shot request,
        /// Propagate how a triggered result spreads, and Values the last applied stretch values.
        /// Empty is all off with null values, which equals the struct's default value.
        /// </summary>
        struct CSSettings
        {
            private bool continuous;
            private bool triggered;
            private Propagate propagate;
            private float[] values;

            public static CSSettings Empty
            {
                get { return new CSSettings(false, false, Propagate.Off, null); }
            }

            internal bool Continuous
            {
                get { return continuous; }
                set { continuous = value; }
            }

            internal bool Triggered
            {
                get { return triggered; }
                set { triggered = value; }
            }

            internal Propagate Propagate
            {
                get { return propagate; }
                set { propagate = value; }
            }

            internal float[] Values
            {
                get { return values; }
                set { values = value; }
            }

            internal CSSettings(bool continu, bool trigger, Propagate prop, float[] val)
            {
                continuous = continu;
                triggered = trigger;
                propagate = prop;
                values = val;
            }
        }

        #endregion CSSettings


        #region Derived functions as part of the LUT
        
        /* These functions are computed if necessary and
         * don't have set operators.
         */
        internal class InvertFunction : SampledFunction
        {
            /// <summary>
            /// Two samples reverse the unit range: 0 maps to 1 and 1 maps to 0.
            /// </summary>
            public InvertFunction()
            {
                this[0.0f] = 1.0f;
                this[1.0f] = 0.0f;
            }
        }

        /// <summary> When image has N intensities (0 &lt;= i &lt;= N) and nr of bits = 16 bits
        /// the removed whites have intensity N-1, while the supressed whites is mapped to 0.0 ( = black)
        /// </summary>
        internal class WhiteSuppressFunction : SampledFunction
        {
            /// <summary>
            /// The samples keep values up to 0.999 unchanged and send both 0.9991 and 1.0 to 0, so
            /// only the very top of the range turns black.
            /// </summary>
            public WhiteSuppressFunction()
            {
                this[0.0f] = 0.0f;
                this[0.999f] = 0.999f;
                this[0.9991f] = 0.0f;
                this[1.0f] = 0.0f;
            }
        }

        #endregion Derived functions as part of the total LUT


        #region Black level / White level settings
        /// <summary>
        /// The levels stay within [0, 1] with blackLevel no greater than whiteLevel; apart from
        /// Reset, only SetLevels writes them.
        /// </summary>
        private float blackLevel = 0.0f;
        private float whiteLevel = 1.0f;

        public virtual float BlackLevel
        {
            get
            {
                return blackLevel;
            }
            set
            {
                // Passes the current white level along, so a black level above it throws. For
                // example, with white at 0.5, setting black to 0.6 fails, and the white level has
                // to be raised first.
                SetLevels(value, whiteLevel);
            }
        }

        public virtual float WhiteLevel
        {
            get
            {
                return whiteLevel;
            }
            set
            {
                SetLevels(blackLevel, value);
            }
        }
        #endregion Black level / White level settings

        #region Window settings

        /// <summary>
        /// Stored in the contrast-brightness function rather than in a field; Compare.Equals avoids
        /// a notification, and so a LUT rebuild, when the same value is set again.
        /// </summary>
        public virtual float Contrast
        {
            get
            {
                return cbFunction.Contrast;
            }
            set
            {
                if  ( ! Compare.Equals( cbFunction.Contrast, value ) )
                {
                    cbFunction.Contrast = value;
                    NotifyChange(null);
                }
            }
        }

        public virtual float Brightness
        {
            get
            {
                return cbFunction.Brightness;
            }
            set
            {
                if ( ! Compare.Equals( cbFunction.Brightness, value ) )
                {
                    cbFunction.Brightness = value;
                    NotifyChange(null);
                }
            }
        }

        public virtual float WindowWidth
        {
            // Derived from contrast and not stored: contrast c maps to the angle (c + 1)·π/4,
            // limited to just below π/2, and the width is 1/tan of that angle. For c = 0 the angle
            // is π/4 and the width is 1; for c = 1 the angle hits its limit and the width is about
            // 1e-5; for c = -1 the angle is 0, 1/tan gives positive infinity and the bound brings
            // it down to MAX_WIDTH.
            get
            {
                float aWidth;

                float contrast = Contrast;

                //map in easily invertible range
                float datan = (contrast + 1.0f) * (float)Math.PI / 4.0f;
                datan = Utils.Bound(0.0f, datan, (float)Math.PI / 2.0f - NEAR_ZERO);

                aWidth = 1.0f / (float)Math.Tan(datan);
                aWidth = Utils.Bound(NEAR_ZERO, aWidth, MAX_WIDTH);

                return aWidth;
            }
            // WindowCenter is read first because it is derived from the current contrast and
            // brightness; once Contrast changes below, reading it would give a different center.
            // Contrast is the inverse of the getter, so width 1 gives 4·atan(1)/π - 1 = 0.
            // Brightness is then recomputed to keep the old center, for example center 0.5 gives
            // brightness 0 at any width. Notifications are Disabled across both writes and
            // re-enabled afterwards, and each write still clears the cached LUT through
            // NotifyChange.
            set
            {
                float center = WindowCenter;

                value = Utils.Bound(NEAR_ZERO, value, MAX_WIDTH);

                State = NotifierState.Disabled;

                Contrast = 4.0f * (float)Math.Atan(1.0f / value) / (float)Math.PI - 1.0f;

                //f(   0) =  1;
                //f(0.5f) =  0;
                //f(   1) = -1;

                Brightness = (1.0f - 2.0f * center) / (1.0f + value);

                State = NotifierState.Enabled;
            }
        }

        public virtual float WindowCenter
        {
            get
            {
                float brightness = Brightness;
                float width = WindowWidth;

                // This inverts the brightness formula used by both setters: with brightness b and
                // width w, center = (1 - b(1 + w)) / 2. So b = 0 gives 0.5 at any width, and b =
                // 0.5 with w = 1 gives 0.
                float center= (1.0f - brightness * width - brightness) / 2.0f;

                return center;
            }
            set
            {
                // Keeps the width by leaving contrast alone and solving only for brightness.
                float width = WindowWidth;
                Brightness = ( 1.0f - 2.0f * value ) / ( 1.0f + width );
            }
        }

        public virtual float SmoothFactor
        {
            get
            {
                return cbFunction.SmoothFactor;
            }
            set
            {
                // SmoothFactor is limited to [0, 0.5]. Unlike Contrast, this setter and the
                // Sigmoid setter notify even when the value is unchanged, so each set rebuilds the
                // LUT.
                value = Utils.Bound(0.0f, value, 0.5f);
                cbFunction.SmoothFactor = value;
                NotifyChange(null);
            }
        }

        public virtual bool Sigmoid
        {
            get
            {
                return cbFunction.Sigmoid;
            }
            set
            {
                cbFunction.Sigmoid = value;
                NotifyChange(null);
            }
        }
        #endregion Window settings

        #region Invert
        public virtual bool Invert
        {
            get
            {
                return invert;
            }
            set
            {
                if (invert != value)
                {
                    invert = value;
                    NotifyChange(null);
                }
            }
        }
        #endregion Invert

        #region Colorize
        public virtual ColorScale ColorScale
        {
            get
            {
                return colorScale;
            }
            set
            {
                // The model owns its color scale. Replacing it with a different object disposes
                // the old one, and assigning null disposes the current one, while assigning the
                // same reference again does nothing. A scale that has been replaced must not be
                // used elsewhere afterwards.
                if(!object.ReferenceEquals( colorScale, value ))
                {
                    if (colorScale != null)
                        colorScale.Dispose();
                    colorScale = value;
                    NotifyChange(null);
                }
            }
        }
        #endregion Colorize

        #region WhiteSuppress
        public virtual bool WhiteSuppress
        {
            get
            {
                return whiteSuppress;
            }
            set
            {
                if (whiteSuppress != value)
                {
                    whiteSuppress = value;
                    NotifyChange(null);
                }
            }
        }
        #endregion WhiteSuppress

        #region LevelDetect
        public virtual bool LevelDetect
        {
            get
            {
                return levelDetect;
            }
            set
            {
                if (levelDetect != value)
                {
                    levelDetect = value;
                    NotifyChange(null);
                }
            }
        }

        private float levelDetectLow;
        private float levelDetectHigh;

        /// <summary>
        /// Both stay 0 until SetLevelDetectInterval is called, and both return to 0 on Reset.
        /// </summary>
        public virtual float LevelDetectLow { get { return levelDetectLow; } }
        public virtual float LevelDetectHigh { get { return levelDetectHigh; } }
        public virtual Color LevelDetectColor
        {
            get
            {
                return levelDetectColor;
            }
            set
            {
                if (!levelDetectColor.Equals(value))
                {
                    levelDetectColor = value;
                    NotifyChange(null);
                }
            }
        }

        public virtual bool LevelDetectTranslucent
        {
            get
            {
                return levelDetectTranslucent;
            }
            set
            {
                if (levelDetectTranslucent != value)
                {
                    levelDetectTranslucent = value;
                    NotifyChange(null);
                }
            }
        }

        #endregion LevelDetect

        #region ContrastStretch

        public virtual bool ContrastStretch
        {
            get
            {
                // Reports true both in continuous mode and while a one-shot trigger is pending.
                return contrastStretch.Continuous || contrastStretch.Triggered;
            }
            set
            {
                // Compares against Continuous only, so setting false while just a trigger is
                // pending changes nothing and leaves the trigger armed. Turning the mode on
                // empties both the pre and post function lists, so functions added with AddFirst
                // or AddLast have to be added again afterwards.
                if (contrastStretch.Continuous != value)
                {
                    contrastStretch.Continuous = value;
                    contrastStretch.Triggered = false;   // don't trigger remains from previous triggering operation if changing the mode
                    if (value)                           // starting ContrastStretch removes extra functions
                    {
                        preFunctions.Clear();
                        postFunctions.Clear();
                    }
                    NotifyChange(null);    // set LUT to dirty
                }
            }
        }

        public virtual void TriggerContrastStretch(bool propagateToResource, bool ignoreModality)
        {
            // While continuous mode is on, a trigger is refused with only an info log and no
            // exception.
            if (contrastStretch.Continuous)
            {
                JLog.Info = "Cannot TriggerContrastStretch while in ContrastStretch mode";
                return;
            }
            if (propagateToResource)
                contrastStretch.Propagate = ignoreModality ? Propagate.IgnoreModality : Propagate.On;
            else
                contrastStretch.Propagate = Propagate.Off;
            contrastStretch.Triggered = true;    // trigger at next NotifyChange
            NotifyChange(null);                  // set LUT to dirty
        }

        public virtual bool HistogramEqualize
        {
            get
            {
                return applyHistogramEqualize;
            }
            set
            {
                if (applyHistogramEqualize != value)
                {
                    applyHistogramEqualize = value;
                    NotifyChange(null);
                }
            }
        }
        #endregion ContrastStretch

        // LUT function stuff:

        #region ILutModel

        #region LutFunction

        protected ContrastBrightnessFunction cbFunction;

        /// <summary>
        /// Pre functions are held in reverse order of their AddFirst calls, because each one is
        /// inserted at index 0; post functions keep the order of their AddLast calls.
        /// </summary>
        private List<SampledFunction> preFunctions;
        private List<SampledFunction> postFunctions;

        /// <summary>
        /// Cached composition of all LUT parts. Null means it must be rebuilt, and NotifyChange,
        /// Reset and DeepClone all set it to null.
        /// </summary>
        private MergeFunction lutFunction;

        public virtual SampledFunction LutFunction
        {
            get
            {
                // Built lazily on the first read after a change. The merge order is white
                // suppress, invert, the post functions, the contrast-brightness function, then the
                // pre functions. By the merge rule noted below, each merged function is applied to
                // the output of those merged before it, so white suppress sees the raw input and
                // the last entry of the pre list, the earliest AddFirst, produces the final
                // output.
                if (lutFunction == null)
                {

                    lutFunction = new MergeFunction();
                    // operators are defined from left to right ( without the brackets )
                    // only after all operations are defined the new function is computed when asked for.
                    // the creation of this LUT function doesn't have to be thread safe because lutFunction is read only by pipeline
                    // and actually that pipeline has to make a deep copy

                    if (whiteSuppress)
                        lutFunction.Merge(WHITE_SUPPRESS);

                    if (invert)
                        lutFunction.Merge(INVERT);

                    //Note: MergeFunction.Merge merges always a preEvaluated sampledfunction; 
                    //      Merges lut and LUT not the other way around
                    //  so f1.Merge(f2) <=> f1(x) = f2.evaluate( f1.evaluate(x) )
                    //  so f1.Merge(f2).evaluate(x) <=> f2(f1(x))   

                    for (int i = 0; i < postFunctions.Count; i++)
                        lutFunction.Merge(postFunctions[i]);

                    lutFunction.Merge(cbFunction);

                    for (int i = 0; i < preFunctions.Count; i++)
                        lutFunction.Merge(preFunctions[i]);
                }
                return lutFunction;
            }
        }
        #endregion LutFunction

        public LutModel()
        {
            // Creates the empty function lists and the contrast-brightness function that
            // LutFunction and the window properties rely on; the other fields keep their declared
            // defaults.
            levelDetectColor = Color.Red;
            //definition of Lut is edit time of the lutmodel job of this lutmodel and all functions are true extensions to it ...
            preFunctions = new List<SampledFunction>();
            postFunctions = new List<SampledFunction>();
            cbFunction = new ContrastBrightnessFunction();
        }

        public LutModel(ILutModel template): this()
        {
            // Copies only contrast, brightness, invert, white suppress, the contrast-stretch mode
            // and histogram equalisation; levels, level detection, the color scale and added
            // functions start at their defaults. Because the template's ContrastStretch also
            // reports a pending trigger as true, the copy is put into continuous mode in that
            // case.
            Contrast = template.Contrast;
            Brightness =  template.Brightness;
            Invert = template.Invert;
            WhiteSuppress = template.WhiteSuppress;
            ContrastStretch = template.ContrastStretch;
            HistogramEqualize = template.HistogramEqualize;
        }

        #region AddFunctions
        /// <summary>
        /// Add a function at the front of this LUT.
        /// Normally this function is a function dependent of the geometric location of the image
        /// ( Interaction with CPS, SPS, and slice )
        /// </summary>
        public virtual void AddFirst(SampledFunction f)
        {
            // Inserting at index 0 means that, of several AddFirst calls, the latest one is merged
            // first among the pre functions; see LutFunction for the resulting order.
            preFunctions.Insert(0, f);
            NotifyChange(null);
        }

        /// <summary>
        /// Add a function at the back of this LUT.
        /// </summary>
        public virtual void AddLast(SampledFunction f)
        {
            // Post functions are merged in the order they were added, after invert and before the
            // contrast-brightness function.
            postFunctions.Add(f);
            NotifyChange(null);
        }

        #endregion AddFunctions

        #region Setting the levels

        private void SetLevels(float aBlackLevel, float aWhiteLevel)
        {
            // All three checks run before anything is stored, so a rejected pair leaves both
            // levels unchanged. Black equal to white is accepted, since only a Compare.Floats
            // result greater than 0 is rejected.
            if (aBlackLevel < 0.0f || 1.0f < aBlackLevel)
                throw new ArgumentException("Black level must be in range [0..1.0].");

            if (aWhiteLevel < 0.0f || 1.0f < aWhiteLevel)
                throw new ArgumentException("White level must be in range [0..1.0].");
                
            if (Compare.Floats(aBlackLevel, aWhiteLevel) > 0)  // alway allow equal
                throw new ArgumentException("Black level must be < than white level.");
	
            //update ?
            if (!Compare.Equals(blackLevel, aBlackLevel) || !Compare.Equals(whiteLevel, aWhiteLevel))
            {
                blackLevel = aBlackLevel;
                whiteLevel = aWhiteLevel;
                NotifyChange(null);
            }
        }

        #endregion

        /// <summary> Sets the Lower and Upper limit on the values for which the LevelDetect has to fire. </summary>
		public virtual void SetLevelDetectInterval( float aLower, float anUpper )
		{
			// Unlike SetLevels, no range check is made here: any lower value up to and including
			// the upper one is accepted, and nothing is stored when the check fails.
			if(Compare.Floats( aLower, anUpper ) > 0 )         // but allow equal
				throw new ArgumentException("Lower value of Lut level-detect range must be < than upper value.");	

			//update ?
			if ( !Compare.Equals(levelDetectLow, aLower) || !Compare.Equals(levelDetectHigh, anUpper) )
			{
				levelDetectLow = aLower;
				levelDetectHigh = anUpper;
				NotifyChange(null);
			}
		}

        protected override void NotifyChange(object argument)
        {
            // The cached function is discarded before notifying, so any listener that reads
            // LutFunction during the notification gets a freshly built one.
            lutFunction = null;
            base.NotifyChange(argument);
        }
        #endregion ILutModel


        #region IPersistence
        public override void Reset()
        {
            // base.Reset runs first. The fields are then assigned directly rather than through
            // their setters, so no per-field notification is sent, and the new lists and new
            // contrast-brightness function bring contrast and brightness back to that function's
            // defaults. The color scale is left as it is.
            base.Reset();

            // reinitialise or change these values to do a real reset
            invert = false;
            whiteSuppress = false;
            contrastStretch = CSSettings.Empty;
            applyHistogramEqualize = false;
            levelDetect = false;
            levelDetectColor = Color.Red;
            levelDetectTranslucent = true;
            levelDetectLow = 0.0f;
            levelDetectHigh = 0.0f;
            blackLevel = 0.0f;
            whiteLevel = 1.0f;
            preFunctions = new List<SampledFunction>();
            postFunctions = new List<SampledFunction>();
            cbFunction = new ContrastBrightnessFunction();

            // Cleared last so the next LutFunction read rebuilds from the reset settings.
            lutFunction = null;
        }
        #endregion IPersistence;

        #region ICloneable
        /// <summary>
        /// The color scale, the contrast-brightness function and each pre and post function are
        /// replaced with clones, so the two models own separate objects; the ColorScale setter and
        /// Dispose both dispose the scale, which would otherwise affect the other model. The cached
        /// LUT is dropped so the clone builds its own.
        /// </summary>
        public override object DeepClone()
        {
            // shallow copy
            LutModel lutModel = (LutModel)base.DeepClone();
            
            // deep copy
            if (colorScale != null)
                lutModel.colorScale = (ColorScale)colorScale.Clone();

            if (cbFunction != null)
                lutModel.cbFunction = (cbFunction.Clone() as ContrastBrightnessFunction);

            if (this.preFunctions != null)
            {
                lutModel.preFunctions		= new List<SampledFunction>();
                for (int i = 0; i < this.preFunctions.Count; i++)
                    lutModel.preFunctions.Add( (preFunctions[i].Clone() as SampledFunction) );
            }

            if ( postFunctions != null )
            {
                lutModel.postFunctions		= new List<SampledFunction>();
                for (int i = 0; i < this.postFunctions.Count; i++)
                    lutModel.postFunctions.Add( (postFunctions[i].Clone() as SampledFunction) );
            }

            lutModel.lutFunction = null;

            return lutModel;
        }
        #endregion
        #region IDisposable
		protected override void Dispose(bool disposing)
		{
			// Disposing is set first; then the color scale, the cached LUT and the
			// contrast-brightness function are each disposed and nulled before the base dispose
			// runs.
			Disposing = true;

			//everything deleted
			if (colorScale != null)
			{
                colorScale.Dispose();
                colorScale = null;
			}
            if (lutFunction != null)
            {
                lutFunction.Dispose();
                lutFunction = null;
            }
            if (cbFunction != null)
            {
                cbFunction.Dispose();
                cbFunction = null;
            }

			base.Dispose(disposing);
		}
		#endregion IDisposable;

        #region System.Object members
        public override string ToString()
        {
            return ObjectInfo.ToString(this);
        }
        #endregion
    }
}
