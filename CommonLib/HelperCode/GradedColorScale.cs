using System.Windows.Media;

//A scale object for turning a value within a range into a color between a start and an end color

namespace CommonLib.HelperCode
{
    /// <summary>
    /// Colours are blended in HSL rather than RGB; the colour setters keep the HSL copies of both
    /// end colours in step.
    /// </summary>
    public class GradedColorScale
    {
        double minimum;
        double maximum;

        Color _startColor;
        Color _endColor;

        public GradedColorScale(double min, double max)
        {
            this.minimum = min;
            this.maximum = max;

            // Set through the properties so the HSL values are worked out too; the default scale
            // runs from opaque red to opaque blue.
            this.StartColor = Color.FromArgb(255, 255, 0, 0);
            this.EndColor = Color.FromArgb(255, 0, 0, 255);
        }

        /// <summary>
        /// Start color for the color gradient.
        /// </summary>
        public Color StartColor
        {
            get
            {
                return _startColor;
            }
            set
            {
                _startColor = value;
                SetStartHSL();
            }
        }
        /// <summary>
        /// End color for the color gradient.
        /// </summary>
        public Color EndColor
        {
            get
            {
                return _endColor;
            }
            set
            {
                _endColor = value;
                SetEndHSL();
            }
        }

        /// <summary>
        /// Hue of the start color.
        /// </summary>
        public double StartH { get; set; }
        /// <summary>
        /// Saturation of the start color.
        /// </summary>
        public double StartS { get; set; }
        /// <summary>
        /// Lightness of the start color.
        /// </summary>
        public double StartL { get; set; }

        /// <summary>
        /// Hue of the end color.
        /// </summary>
        public double EndH { get; set; }
        /// <summary>
        /// Saturation of the end color.
        /// </summary>
        public double EndS { get; set; }
        /// <summary>
        /// Lightness of the end color.
        /// </summary>
        public double EndL { get; set; }

        void SetStartHSL()
        {
            double H, S, L;
            ColorHelpers.RGB2HSL(this.StartColor, out H, out S, out L);
            this.StartH = H;
            this.StartS = S;
            this.StartL = L;
        }

        void SetEndHSL()
        {
            double H, S, L;
            ColorHelpers.RGB2HSL(this.EndColor, out H, out S, out L);
            this.EndH = H;
            this.EndS = S;
            this.EndL = L;
        }

        /// <summary>
        /// Values outside [minimum, maximum] return the end colours exactly. Values inside are
        /// rebuilt from the stored HSL values, so setting StartH and the others directly changes
        /// only in-range colours.
        /// </summary>
        public Color GetYieldColor(double value)
        {
            //If the value is greater than the "max" it'll return the end color.
            if (value > maximum)
            {
                return EndColor;
            }
            //If the value is less than the "min" it'll return the start color.
            if (value < minimum)
            {
                return StartColor;
            }

            // When minimum equals maximum, only value == minimum reaches here, giving 0/0 = NaN,
            // which the next check replaces with the midpoint.
            double percent = (value - this.minimum) / (this.maximum - this.minimum);
            if (this.minimum == this.maximum)
            {
                percent = 0.5;
            }

            //Corrects the hue.
            double H; // hue correction variable.
            // Hue always moves upward from StartH, wrapping past 1 back to 0 when EndH is lower.
            // For example, StartH 0.8, EndH 0.2 and percent 0.5 give diff 0.4 and H = 1.0, which
            // becomes 0.
            if (StartH > EndH)
            {
                double diff = 1.0 + EndH - StartH;
                H = StartH + (percent * diff);
                if (H > 1)
                {
                    H -= 1.0;
                }
            }
            else
            {
                double diff = EndH - StartH;
                H = StartH + (percent * diff);
            }
            // Hue 1 is the same point on the wheel as hue 0; this keeps H below 1.
            if (H == 1) { H = 0; }

            double L; // lightness correction variable.
            // Both branches give StartL + percent * (EndL - StartL).
            if (StartL > EndL)
            {
                double diff = StartL - EndL;
                L = StartL - (percent * diff);
            }
            else
            {
                double diff = EndL - StartL;
                L = StartL + (percent * diff);
            }

            double S = StartS + (percent * (EndS - StartS)); // saturation correction variable.
            return ColorHelpers.HSL2RGB(H, S, L);
        }
    }
}
