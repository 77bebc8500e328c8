using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace WreckMPLauncher {
    public struct AnimatedBrush {
        public Color off;
        public Color on;

        public Brush brush;

        public AnimatedBrush(Color off, Color on, Brush brush) {
            this.off = off;
            this.on = on;
            this.brush = brush;
        }

        public AnimatedBrush(uint color_off, uint color_on, Brush brush) {
            this.off = ColorFromInt(color_off);
            this.on = ColorFromInt(color_on);
            this.brush = brush;
        }

        public Color LerpColor(float t, bool forward) {
            if (forward) {
                return Color.FromArgb(
                    (byte)((1.0f - t) * this.off.A + t * this.on.A),
                    (byte)((1.0f - t) * this.off.R + t * this.on.R),
                    (byte)((1.0f - t) * this.off.G + t * this.on.G),
                    (byte)((1.0f - t) * this.off.B + t * this.on.B)
                    );
            }

            return Color.FromArgb(
                    (byte)((1.0f - t) * this.on.A + t * this.off.A),
                    (byte)((1.0f - t) * this.on.R + t * this.off.R),
                    (byte)((1.0f - t) * this.on.G + t * this.off.G),
                    (byte)((1.0f - t) * this.on.B + t * this.off.B)
            );
        }

        public static Color ColorFromInt(uint color) {
            return Color.FromArgb((byte)(color >> 24),
                    (byte)(color >> 16),
                    (byte)(color >> 8),
                    (byte)color);
        }
    };

    public struct EventSource {
        // Only use one of these
        public UIElement option1;
        public ContentElement option2;

        public static implicit operator EventSource(UIElement element) {
            return new EventSource() {
                option1 = element
            };
        }

        public static implicit operator EventSource(ContentElement element) {
            return new EventSource() {
                option2 = element
            };
        }

        public bool IsMouseOver {
            get {
                if (this.option1 != null) return option1.IsMouseOver;
                if (this.option2 != null) return option2.IsMouseOver;
                return false;
            }
        }

        public event MouseEventHandler MouseEnter {
            add {
                if (this.option1 != null) option1.MouseEnter += value;
                if (this.option2 != null) option2.MouseEnter += value;
            }
            remove {
                if (this.option1 != null) option1.MouseEnter -= value;
                if (this.option2 != null) option2.MouseEnter -= value;
            }
        }

        public event MouseEventHandler MouseLeave {
            add {
                if (this.option1 != null) option1.MouseLeave += value;
                if (this.option2 != null) option2.MouseLeave += value;
            }
            remove {
                if (this.option1 != null) option1.MouseLeave -= value;
                if (this.option2 != null) option2.MouseLeave -= value;
            }
        }

        public event MouseButtonEventHandler MouseDown {
            add {
                if (this.option1 != null) option1.MouseDown += value;
                if (this.option2 != null) option2.MouseDown += value;
            }
            remove {
                if (this.option1 != null) option1.MouseDown -= value;
                if (this.option2 != null) option2.MouseDown -= value;
            }
        }

        public event MouseButtonEventHandler MouseUp {
            add {
                if (this.option1 != null) option1.MouseUp += value;
                if (this.option2 != null) option2.MouseUp += value;
            }
            remove {
                if (this.option1 != null) option1.MouseUp -= value;
                if (this.option2 != null) option2.MouseUp -= value;
            }
        }
    };
}
