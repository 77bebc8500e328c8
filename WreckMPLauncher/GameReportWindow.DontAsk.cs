/*
 * Polls dontShowAgain_Value every 100 ms in an endless loop. When the value changes, it animates
 * borderHighlight and dontAsk's background over 250 ms between the starting highlight color and a
 * version darkened to 30%. bPrevValue starts true, so the first poll that reads false already runs
 * the animation.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace WreckMPLauncher {
    /// <summary>
    /// Interaction logic for GameReportWindow.xaml
    /// </summary>
    public partial class GameReportWindow : Window {
        async void SetDontAskState() {
            var bPrevValue = true;
            // Taken once, so repeated toggles blend between the same two colors instead of
            // darkening further each time.
            var HighlightColor = ((SolidColorBrush)borderHighlight.Background).Color;
            while(true) {
                var bNewValue = dontShowAgain_Value;

                if (bPrevValue != bNewValue) {

                    var prevColor = HighlightColor;
                    // Each RGB channel is scaled by 0.3 and alpha is kept, so red 200 becomes 60.
                    var nextColor = Color.FromArgb(
                        HighlightColor.A,
                        (byte)(HighlightColor.R * 0.3), 
                        (byte)(HighlightColor.G * 0.3), 
                        (byte)(HighlightColor.B * 0.3));

                    // When the value becomes true, the highlight brightens from the dark color to
                    // the original; when it becomes false, it darkens.
                    var highlightAnimation = new ColorAnimation {
                        From = bNewValue ? nextColor : prevColor,
                        To = !bNewValue ? nextColor : prevColor,
                        Duration = new Duration(TimeSpan.FromMilliseconds(250)),
                        FillBehavior = FillBehavior.HoldEnd,
                    };
                    borderHighlight.Background = new SolidColorBrush(!bNewValue ? nextColor : prevColor);
                    borderHighlight.Background.BeginAnimation(SolidColorBrush.ColorProperty, highlightAnimation);
                    // Opacity is set at once, not animated, so the highlight shows only while the
                    // value is true.
                    borderHighlight.Opacity = bNewValue ? 1 : 0;


                    // Runs opposite to the highlight: true darkens dontAsk's background and fades
                    // its opacity from 1 to 0, while false does the reverse.
                    var backgroundAnimation = new ColorAnimation {
                        From = bNewValue ? prevColor : nextColor,
                        To = !bNewValue ? prevColor : nextColor,
                        Duration = new Duration(TimeSpan.FromMilliseconds(250)),
                        FillBehavior = FillBehavior.HoldEnd,
                    };
                    var opacityAnimation = new DoubleAnimation() {
                        From = bNewValue ? 1 : 0,
                        To = !bNewValue ? 1 : 0,
                        Duration = new Duration(TimeSpan.FromMilliseconds(250)),
                        FillBehavior = FillBehavior.HoldEnd,
                    };
                    // The task is discarded, so the polling loop does not wait for these
                    // animations to start.
                    _ = TaskEx.OnCallerThread.Execute(async () => {
                        dontAsk.Background.BeginAnimation(SolidColorBrush.ColorProperty, backgroundAnimation);
                        dontAsk.Background.BeginAnimation(SolidColorBrush.OpacityProperty, opacityAnimation);
                        await Task.Delay(100);
                        return true;
                    });
                }
                bPrevValue = bNewValue;

                await Task.Delay(100);
            }
        }
    }
}
