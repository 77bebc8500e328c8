/*
 * Holds an off and on colour pair with the brush they animate, and blends linearly between the two
 * so hover animations can step a brush from one colour to the other.
 */
using System.Windows.Media;

namespace WreckMPLauncher
{
    public struct AnimatedBrush
    {
        public Color off, on;
        public Brush brush;

        public AnimatedBrush(Color off, Color on, Brush brush)
        {
            this.off = off;
            this.on = on;
            this.brush = brush;
        }

        public AnimatedBrush(uint color_off, uint color_on, Brush brush)
        {
            off = ColorFromInt(color_off);
            on = ColorFromInt(color_on);
            this.brush = brush;
        }

        /// <summary>
        /// A colour pair with no brush, for callers that only blend with LerpColor.
        /// </summary>
        public AnimatedBrush(uint color_off, uint color_on) : this(color_off, color_on, null)
        {
        }

        /// <summary>
        /// Reversing t makes the backward blend start at on and end at off; e.g. off.A 0, on.A 255
        /// and t 0.5 give 127.5, which the byte cast truncates to 127.
        /// </summary>
        public Color LerpColor(float t, bool forward)
        {
            if (!forward) t = 1 - t;
            return Color.FromArgb(
                (byte)(off.A + (on.A - off.A) * t),
                (byte)(off.R + (on.R - off.R) * t),
                (byte)(off.G + (on.G - off.G) * t),
                (byte)(off.B + (on.B - off.B) * t)
          );
        }

        public static Color ColorFromInt(uint color)
        {
            return Color.FromArgb(
              (byte)((color >> 24) & 0xFF),
              (byte)((color >> 16) & 0xFF),
              (byte)((color >> 8) & 0xFF),
              (byte)((color >> 0) & 0xFF)
            );
        }
    }
}
