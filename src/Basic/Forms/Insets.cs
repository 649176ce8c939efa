using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms {

    /// <summary>
    /// This class represents the rectangle area-distance between a container and a child.
    /// </summary>
    /// <remarks>
    /// This class is similar to the AWT Insets.
    /// </remarks>
    public class Insets: ICloneable {

        private int top;
        private int left;
        private int bottom;
        private int right;

        /// <summary>
        /// Gets or sets the top value.
        /// </summary>
        /// <value>The top.</value>
        public int Top {
            get {
                return this.top;
            }
            set {
                this.top = value;
            }
        }

        /// <summary>
        /// Gets or sets the left value.
        /// </summary>
        /// <value>The left.</value>
        public int Left {
            get {
                return this.left;
            }
            set {
                this.left = value;
            }
        }

        /// <summary>
        /// Gets or sets the bottom value.
        /// </summary>
        /// <value>The bottom.</value>
        public int Bottom {
            get {
                return this.bottom;
            }
            set {
                this.bottom = value;
            }
        }

        /// <summary>
        /// Gets or sets the right value
        /// </summary>
        /// <value>The right.</value>
        public int Right {
            get {
                return this.right;
            }
            set {
                this.right = value;
            }
        }

        /// <summary>
        /// True only when all four sides are zero; negative values count as non-empty.
        /// </summary>
        public bool IsEmpty
        {
            get {
                return (this.top == 0 && this.left == 0 && this.bottom == 0 && this.right == 0);
            }
        }

        /// <summary>
        /// Constructs a new instance of this class.
        /// </summary>
        /// <param name="aTop">A top.</param>
        /// <param name="aLeft">A left.</param>
        /// <param name="aBottom">A bottom.</param>
        /// <param name="aRight">A right.</param>
        public Insets(int aTop, int aLeft, int aBottom, int aRight) {
            this.top = aTop;
            this.left = aLeft;
            this.bottom = aBottom;
            this.right = aRight;
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>The new copy.</returns>
        public object Clone() {
            // All four fields are ints, so a memberwise copy is fully independent.
            return (MemberwiseClone());
        }
    }

}
