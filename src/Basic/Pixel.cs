#region Using directives
using System;
using Color = System.Drawing.Color;
#endregion


namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic 
{
    /// <summary>
    /// Represents a generic, volatile pixel. Pixel class doesn't support all
    /// types of value as target RGB mask. Currently only gray RGB masks and
    /// default 8 bit RGB masks are supported.
    /// </summary>
    public class Pixel : AbstractPixel
    {
        /// <summary>
        /// Holds value of the pixel.
        /// </summary>
        private uint pixelValue;

        /// <summary>
        /// Holds red color mask.
        /// </summary>		
        private uint redMask;

        /// <summary>
        /// Holds green color mask.
        /// </summary>
        private uint greenMask;

        /// <summary>
        /// Holds blue color mask.
        /// </summary>
        private uint blueMask;

        /// <summary>
        /// Gets the value
        /// </summary>
        public virtual uint Value
        {
            get
            {
                return pixelValue;
            }
        }

        /// <summary>
        /// Gets the red 
        /// </summary>
        public virtual uint Red
        {
            get
            {
                return this.Color.R;
            }
        }

        /// <summary>
        /// Gets the green 
        /// </summary>
        public virtual uint Green
        {
            get
            {
                return this.Color.G;
            }
        }

        /// <summary>
        /// Gets the blue 
        /// </summary>
        public virtual uint Blue
        {
            get
            {
                return this.Color.B;
            }
        }

        /// <summary>
        /// Gets the gray 
        /// </summary>
        public virtual uint Gray
        {
            get
            {
                return this.GetGray(8);
            }
        }

        /// <summary>
        /// Gets the red mask
        /// </summary>
        public virtual uint RedMask
        {
            get
            {
                return redMask;
            }
        }

        /// <summary>
        /// Gets the greenmask
        /// </summary>
        public virtual uint GreenMask 
        {
            get
            {
                return greenMask;
            }
        }

        /// <summary>
        /// Gets the blue mask
        /// </summary>
        public virtual uint BlueMask 
        {
            get
            {
                return blueMask;
            }
        }

        /// <summary>
        /// Returns color of the pixel.
        /// </summary>
        /// <returns>Color of the pixel</returns>
        public virtual Color Color
        {
            get
            {
                if(this.IsGray())
                {
                    uint v = this.GetGray(8);
                    // The grey value is copied into the blue, green and red bytes; the alpha byte
                    // stays zero, so the returned Color is fully transparent.
                    return Color.FromArgb((int) v | (int) (v << 8) | (int) (v << 16)); 
                }
                else
                {
                    // Only the default 8 bit masks reach this branch, so the value is read
                    // directly as ARGB, and its top byte becomes alpha.
                    return Color.FromArgb((int) pixelValue);
                }
            }
        }

        /// <summary>
        /// Creates new instance of this class using value of the pixel and color channel
        /// masks (bit maps of color channel).
        /// </summary>
        /// <param name="aValue">Pixel value</param>
        /// <param name="aRedMask">Red target bit map</param>
        /// <param name="aGreenMask">Green target bit map</param>
        /// <param name="aBlueMask">Blue target bit map</param>
        public Pixel(uint aValue, uint aRedMask, uint aGreenMask, uint aBlueMask) 
        {
            pixelValue = aValue;			
            redMask = aRedMask;
            greenMask = aGreenMask;
            blueMask = aBlueMask;
            // Grey pixels accept any mask; colour pixels must use the exact 0x00FF0000,
            // 0x0000FF00, 0x000000FF layout or construction fails.
            if(!this.IsGray())
            {
                if (redMask   !=  0x00FF0000 || 
                    greenMask !=  0x0000FF00 || 
                    blueMask  !=  0x000000FF) 
                { 
                    throw new NotImplementedException("Only default 8 bit rgb masks are supported");
                } 
            }
        }

        /// <summary>
        /// Creates new instance of this class using value of the pixel and color channel
        /// mask (bit map of color channel). The value will be same throughout all color
        /// channels.
        /// </summary>
        /// <param name="aValue">Pixel value</param>
        /// <param name="mask">Target bit map</param>
        public Pixel(uint aValue, int mask): this(aValue, (uint)mask) {}

        /// <summary>
        /// Creates new instance of this class using value of the pixel and color channel
        /// mask (bit map of color channel). The value will be same throughout all color
        /// channels.
        /// </summary>
        /// <param name="aValue">Pixel value</param>
        /// <param name="mask">Target bit map</param>
        public Pixel(uint aValue, uint mask)
        {
            // This overload skips the mask check because equal masks always make the pixel grey.
            pixelValue = aValue;			
            redMask = mask;
            greenMask = mask;
            blueMask = mask;
        }

        /// <summary>
        /// Creates new instance of this class using value of color
        /// </summary>
        /// <param name="c">Source color</param>
        public Pixel(Color c)
        {
            pixelValue = (uint) c.ToArgb();			
            redMask = 0x00FF0000;
            greenMask = 0x0000FF00;
            blueMask = 0x000000FF;
        }

        /// <summary>
        /// Creates new instance of this class using the pixel value and masks (bit maps per
        /// color channel) that are embedded in the specified template.
        /// </summary>
        /// <param name="template">Template (source) pixel</param>
        public Pixel(Pixel template)
        {
            pixelValue = template.pixelValue;			
            redMask = template.redMask;
            greenMask = template.greenMask;
            blueMask = template.blueMask;
        }

        /// <summary>
        /// Gets pixel as gray value (0.299 * R + 0.587 * G + 0.114 * B).
        /// </summary>
        /// <param name="bits">Returned gray value will be with the specified bits</param>
        /// <returns>Gray value</returns>
        public virtual uint GetGray(int bits)
        {
            uint gray;
            if(!this.IsGray())
            {
                // Red, Green and Blue go through Color, which is built from the 8 bit layout, so
                // this weighted sum is an 8 bit value before rescaling.
                gray = (uint) ((0.299f) * this.Red + (0.587f) * this.Green + (0.114f) * this.Blue);
            }
            else
            {
                gray = this.pixelValue;
            }

            // Rescales gray from the requested bit depth to the width of blueMask, one bit per
            // step. For example, 8 bits against a 0xFFF mask shifts gray right four times, and
            // against 0x3F it shifts left twice.
            int grayMask = (1 << bits) - 1;
            // The loops assume blueMask has the form 2^n - 1. For any other mask they stop at the
            // first power-of-two boundary past it.
            while(grayMask > blueMask)
            {
                grayMask >>= 1;
                gray <<= 1;
            }
            while(grayMask < blueMask)
            {
                grayMask <<= 1;
                gray >>= 1;
            }

            return gray;
        }

        /// <summary>
        /// Returns true if the pixel is gray value. It is gray if its red, green and
        /// blue masks are equal.
        /// </summary>
        /// <returns>True if the pixel is gray</returns>
        public virtual bool IsGray()
        {
            // A single shared mask marks a pixel as grey, whatever that mask's value is.
            return redMask == greenMask && redMask == blueMask;
        }

        /// <summary>
        /// Gets this pixel but in reverse contrast. The resulting pixel has
        /// exactly same color channel masks as original pixel.
        /// </summary>
        /// <returns>New pixel in reverse contrast</returns>
        public virtual Pixel Contrast()
        {
            if(this.IsGray())
            {
                // BlueMask will enclose all other masks in GRAY
                // So it alone bounds the reversed value
                return new Pixel(~this.pixelValue & this.blueMask, this.blueMask); 
            }
            else
            {
                // Flips only the bits covered by the channel masks, so bits outside them,
                // including alpha, come out as zero.
                return new Pixel(~pixelValue & (redMask | greenMask | blueMask), redMask, greenMask, blueMask);
            }
        }

        #region HASHCODE AND EQUALS
        
        /// <summary>
        /// Checks equality of two Pixel instances
        /// </summary>
        /// <param name="obj">An instance of Pixel class to be compared to this instance</param>
        /// <returns>Return true if the pixels are equal</returns>
        public override bool Equals(object obj)
        {
            // Equal pixels need the same value and all three masks. The hash code uses the value
            // alone, which still agrees with this.
            return (obj is Pixel) && (this.pixelValue == ((Pixel)obj).Value) && (this.redMask == ((Pixel)obj).RedMask)
                    && (this.greenMask == ((Pixel)obj).GreenMask) && (this.blueMask == ((Pixel)obj).BlueMask);
        }

        /// <summary>
        /// Returns the hash code.
        /// </summary>
        /// <returns>Hash code for this object</returns>
        public override int  GetHashCode()
        {
            return this.pixelValue.GetHashCode();
        }
        #endregion

    }
}
