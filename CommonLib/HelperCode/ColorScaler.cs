/*
 * Maps a number in a min to max range to a colour that runs red, yellow, green, cyan, blue as the
 * value rises; three derived points split the range into quarters, and each quarter ramps one
 * channel.
 */
using System.Windows.Media;

//A scaler object for turning a value within a range into a color

namespace CommonLib.HelperCode
{
    public class ColorScaler
    {
        double minimum;
        double maximum;

        double midpoint;
        double midpointLower;
        double midpointUpper;

        public ColorScaler(double min, double max)
        {
            this.minimum = min;
            this.maximum = max;
            // For min 0 and max 100, the three points are 25, 50 and 75.
            this.midpoint = min + (max - min) / 2;
            this.midpointLower = min + (this.midpoint - min) / 2;
            this.midpointUpper = this.midpoint + (max - this.midpoint) / 2;
        }

        public Color GetYieldColor(double value)
        {
            // Equal bounds leave no range to scale, so every value is green.
            if (this.minimum == this.maximum)
            {
                return Colors.Green;
            }

            if (value <= this.midpoint)
            {
                return GetYieldColorLower(value);
            }
            else
            {
                return GetYieldColorUpper(value);
            }
        }

        public Color GetYieldColorLower(double value)
        {
            int r = 0;
            int g = 0;
            if (value < this.minimum)
            {
                r = 255;
            }
            else if (value >= this.midpointLower)
            {
                g = 255;
                // Red falls from 255 to 0 as the value goes from the lower point to the midpoint;
                // with a range of 0 to 100, value 37.5 gives red 127 and green 255.
                r = (int)(255 - (value - this.midpointLower) / (this.midpoint - this.midpointLower) * 255);
            }
            else
            {
                r = 255;
                g = (int)(((value - this.minimum) / (this.midpointLower - this.minimum)) * 255);
            }
            return Color.FromArgb(255, (byte)r, (byte)g, 0);
        }

        Color GetYieldColorUpper(double value)
        {
            int r = 0;
            int g = 0;
            if (value > this.maximum)
            {
                g = 255;
            }
            else if (value >= this.midpointUpper)
            {
                g = 255;
                r = (int)(255 - (value - this.midpointUpper) / (this.maximum - this.midpointUpper) * 255);
            }
            else
            {
                r = 255;
                g = (int)((value - this.midpoint) / (this.midpointUpper - this.midpoint) * 255);
            }
            // The local r feeds the green channel and g feeds the blue one, so this half runs
            // green, cyan, blue; value 62.5 gives (0,255,127), and anything above max gives pure
            // blue.
            return Color.FromArgb(255, 0, (byte)r, (byte)g);
        }
    }
}
