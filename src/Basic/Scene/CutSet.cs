using System;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// CutSet describes a set of Cuts.
    /// </summary>
    public class CutSet : Cut
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Constructor.
        /// </summary>
        public CutSet(string type, Cut[] cuts)
        {
            this.cuts.AddRange(cuts);

            if (string.CompareOrdinal(type.ToUpper(), "UNION") == 0)
            {
                this.type = CutSetType.Union;
            }
            else if (string.CompareOrdinal(type.ToUpper(), "INTERSECTION") == 0)
            {
                this.type = CutSetType.Intersection;
            }
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets/sets the collection of contained Cuts.
        /// </summary>
        public List<Cut> Cuts
        {
            get { return cuts; }
            // Replaces the list itself, and null is accepted. After that, the indexer and AddCut
            // act on the new reference.
            set { cuts = value; }
        }

        /// <summary>
        /// Gets/sets a contained Cut by index.
        /// </summary>
        public Cut this[int index]
        {
            get { return cuts[index]; }
            set { cuts[index] = value; }
        }

        /// <summary>
        /// Gets/sets the CutSetType.
        /// </summary>
        public CutSetType Type
        {
            get { return type; }
            set { type = value; }
        }
        #endregion

        #region PUBLIC METHODS

        public void AddCut(Cut value)
        {
            cuts.Add(value);
        }

        #endregion
        #region PRIVATE
        #region PRIVATE FIELDS
        /// <summary>
        /// CutType.
        /// </summary>
        private CutSetType type;

        /// <summary>
        /// Contained Cuts.
        /// </summary>
        private List<Cut> cuts = new List<Cut>();
        #endregion
        #endregion
    }
}
