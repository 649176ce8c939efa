namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using Basic.Interfaces;
    using Basic;
    using Basic.Constants;
    using Interfaces;
    using Basic.Log;

    /// <summary>Lut and color related model treatment.<br />Definition and implementation of a lut model.</summary>
    /// <remarks>Definition and implementation of a lut model.</remarks>
    public class ModalityLutModel : LutModel, IModalityLutModel
    {
        /// <summary>
        /// Starts as Undefined, so linearity is unknown until a caller sets it.
        /// </summary>
        private ThreeState linear = ThreeState.Undefined;

        ///<summary>Constructor</summary>
        ///<since>1.0.9.1</since> 
        public ModalityLutModel() : base()
        {
        }

        ///<inherit/>
        public static ModalityLutModel Default { get { return new ModalityLutModel(); } }

        /// <summary>Defines the linearity of the Modality LUT</summary>
        public ThreeState Linear
        {
            get
            {
                return linear;
            }
            // This setter does not call NotifyChange, so listeners are not told when linearity
            // changes.
            set
            {
                linear = value;
            }
        }
    }
}
