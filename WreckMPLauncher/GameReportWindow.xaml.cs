/*
 * Collects a post-session rating and consent to send logs through custom-drawn controls, then
 * exposes the result in public fields that whoever opened the window reads after it closes. The
 * constructor wires each clickable region to an AnimatedElement whose per-step callbacks recolor
 * gradient stops, labels and checkbox covers as t advances. The two rating tiles share state
 * through goodGameplay and their enableMouseOver flags, so picking one tile turns hover effects
 * back on for the other. Send checks both inputs and flashes whichever is missing. It closes with
 * send set only once a rating exists and consent is ticked, while Don't send and the close glyph
 * leave send false.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using UIColor = System.Windows.Media.Color;

namespace WreckMPLauncher
{
    public partial class GameReportWindow : Window
    {
        private AnimatedElement exitWindow;
        private AnimatedElement bugreport_link_anim;
        private AnimatedElement check_dontShowAgain_anim;
        private AnimatedElement check_consent_anim;
        private AnimatedElement noIssues_anim;
        private AnimatedElement severeIssues_anim;

        /// <summary>
        /// Color pairs for the rating tiles. The BG1 and BG2 variants feed a tile's two gradient
        /// stops, and the mouseOver variants start from the hover color because a tile is clicked
        /// while the pointer is on it. Field initializers can use the consts declared below because
        /// consts are compile-time values.
        /// </summary>
        private AnimatedBrush sessionRatingMouseOver = new(sessionRatingBGnormal, sessionRatingBGhover);
        private AnimatedBrush sessionRatingSelected_FG = new(sessionRatingFGnormal, sessionRatingBGnormal);
        private AnimatedBrush sessionRatingSelected_BG1_mouseOff = new(sessionRatingBGnormal, sessionRatingBGselected1);
        private AnimatedBrush sessionRatingSelected_BG1_mouseOver = new(sessionRatingBGhover, sessionRatingBGselected1);
        private AnimatedBrush sessionRatingSelected_BG2_mouseOff = new(sessionRatingBGnormal, sessionRatingBGselected2);
        private AnimatedBrush sessionRatingSelected_BG2_mouseOver = new(sessionRatingBGhover, sessionRatingBGselected2);
        private const uint sessionRatingBGnormal = 0xFF1E2126;
        private const uint sessionRatingBGhover = 0xFF23262B;
        private const uint sessionRatingBGselected1 = 0xFF8692A5;
        private const uint sessionRatingBGselected2 = 0xFF687484;
        private const uint sessionRatingFGnormal = 0xFF626D80;

        /// <summary>
        /// Read by the caller after the window closes: null until a rating is picked, true for No
        /// issues and false for Severe issues. send is set only by a successful Send.
        /// </summary>
        public bool? goodGameplay;
        public bool send;
        public bool dontShowAgain_Value;
        /// <summary>
        /// Track whether the red rating border and the "(required)" hint are showing, so Send does
        /// not fade them in twice and a later click knows to fade them out.
        /// </summary>
        private bool sessionRatingBorderVisible;
        private bool consent_Value;
        private bool consentErrorVisible;

        public GameReportWindow()
        {
            InitializeComponent();

            exitWindow = new(exitAppButton, AnimateEvents.MouseEnter | AnimateEvents.MouseLeave | AnimateEvents.MouseClick)
            {
                mouseOver_animatedBrushes = new AnimatedBrush[] { new(UIColor.FromRgb(107, 119, 138), Colors.Red, exitAppButton.Foreground) },
                mouseClickAction = (AnimatedElement s, MouseButtonEventArgs e, object[] args) => { CloseWindow(); }
            };
            bugreport_link_anim = new(bugreport_link, AnimateEvents.MouseEnter | AnimateEvents.MouseLeave | AnimateEvents.MouseClick)
            {
                mouseOver_animatedBrushes = new AnimatedBrush[] { new(0xFF80C72F, 0xFF8FE033, bugreport_link.Foreground) },
                mouseClickAction = (AnimatedElement a, MouseButtonEventArgs b, object[] e) => { OpenBugreportGuide(); }
            };
            // The click flips the value and writes it into slot 1 of the custom args. The array
            // holds a boxed copy of the bool taken at construction, so without this
            // AnimateCheckboxToggle would keep seeing the old value.
            check_dontShowAgain_anim = new(check_dontShowAgain_trigger, AnimateEvents.MouseEnter | AnimateEvents.MouseLeave | AnimateEvents.MouseClick)
            {
                mouseOver_animatedBrushes = new AnimatedBrush[] { new(0xFF616D82, 0xFF7988A4, dontShowAgain_text.Foreground) },
                mouseClickAction = (AnimatedElement s, MouseButtonEventArgs e, object[] args) => { dontShowAgain_Value = !dontShowAgain_Value; check_dontShowAgain_anim.mouseClick_customArgs[1] = dontShowAgain_Value; },
                animateMouseClick = true,
                mouseClickAction_Update = AnimateCheckboxToggle,
                mouseClick_customArgs = new object[] { check_dontShowAgain_cover, dontShowAgain_Value }
            };
            // Same toggle scheme as the checkbox above, applied to the consent flag that Send
            // requires.
            check_consent_anim = new(check_consent_trigger, AnimateEvents.MouseEnter | AnimateEvents.MouseLeave | AnimateEvents.MouseClick)
            {
                mouseOver_animatedBrushes = new AnimatedBrush[] { new(0xFF616D82, 0xFF7988A4, consent_text.Foreground) },
                mouseClickAction = (AnimatedElement s, MouseButtonEventArgs e, object[] args) => { consent_Value = !consent_Value; check_consent_anim.mouseClick_customArgs[1] = consent_Value; },
                animateMouseClick = true,
                mouseClickAction_Update = AnimateCheckboxToggle,
                mouseClick_customArgs = new object[] { check_consent_cover, consent_Value }
            };
            // The last custom arg marks which tile this is, with true for No issues. The first
            // three args are this tile's stops and label, and the next three are the other tile's,
            // which SessionRatingClickUpdate fades back to normal.
            noIssues_anim = new(noIssues_trigger, AnimateEvents.MouseEnter | AnimateEvents.MouseLeave | AnimateEvents.MouseClick)
            {
                mouseOverTransitionUpdate = SessionRatingHoverUpdate,
                mouseOver_customArgs = new object[] { noIssuesBG1, noIssuesBG2 },
                animateMouseClick = true,
                mouseClickAction_Update = SessionRatingClickUpdate,
                mouseClick_customArgs = new object[] { noIssuesBG1, noIssuesBG2, noIssuesFG, severeIssuesBG1, severeIssuesBG2, severeIssuesFG, true }
            };
            // Mirror of the No issues setup, with the argument groups swapped and false as the
            // tile marker.
            severeIssues_anim = new(severeIssues_trigger, AnimateEvents.MouseEnter | AnimateEvents.MouseLeave | AnimateEvents.MouseClick)
            {
                mouseOverTransitionUpdate = SessionRatingHoverUpdate,
                mouseOver_customArgs = new object[] { severeIssuesBG1, severeIssuesBG2 },
                animateMouseClick = true,
                mouseClickAction_Update = SessionRatingClickUpdate,
                mouseClick_customArgs = new object[] { severeIssuesBG1, severeIssuesBG2, severeIssuesFG, noIssuesBG1, noIssuesBG2, noIssuesFG, false }
            };
            // Follows "Don't show this again" with the highlight behind it.
            SetDontAskState();
        }

        private void CloseWindow()
        {
            Close();
        }

        /// <summary>
        /// Runs for each animation step of a tile click, with t as progress and t == 1 as the last
        /// step.
        /// </summary>
        private void SessionRatingClickUpdate(AnimatedElement sender, MouseButtonEventArgs e, float t, object[] args)
        {
            bool enable = (bool)args[6];
            // Clicking the tile that is already selected does nothing. While goodGameplay is null
            // neither tile matches, so the first pick always proceeds. Hover is then switched off
            // on the picked tile so its hover callback cannot overwrite the selected colors, and
            // switched back on for the other tile.
            if (enable == goodGameplay)
                return;

            (enable ? noIssues_anim : severeIssues_anim).enableMouseOver = false;
            (!enable ? noIssues_anim : severeIssues_anim).enableMouseOver = true;

            // The picked tile moves to the selected colors. The other tile is faded back only if
            // it was selected before, since otherwise it is already in its normal colors.
            SessionRatingClickUpdate_SingleItem(args[0] as GradientStop, args[1] as GradientStop, args[2] as Label, t, true);
            if (goodGameplay != null)
            {
                SessionRatingClickUpdate_SingleItem(args[3] as GradientStop, args[4] as GradientStop, args[5] as Label, t, false);
            }
                
            // If Send showed the red border, it shrinks along with the pick as (1 - t) * 2, for
            // example 1 at t = 0.5 and 0 at t = 1.
            if(sessionRatingBorderVisible)
                sessionRatingBorder.BorderThickness = new Thickness((1f - t) * 2f);
            // The choice is committed only at the final step, so the early-return check above
            // keeps seeing the old value while the animation runs.
            if (t == 1)
            {
                goodGameplay = enable;
                sessionRatingBorderVisible = false;
            }
        }

        /// <summary>
        /// Sets one tile's two gradient stops and its label color for progress t. enable chooses
        /// the selected-from-hover brushes for the picked tile and the selected-from-normal brushes
        /// for the tile being cleared, and it is also passed to LerpColor along with t.
        /// </summary>
        private void SessionRatingClickUpdate_SingleItem(GradientStop stop1, GradientStop stop2, Label fg, float t, bool enable)
        {
            UIColor target_color1 = (enable ? sessionRatingSelected_BG1_mouseOver : sessionRatingSelected_BG1_mouseOff).LerpColor(t, enable);
            UIColor target_color2 = (enable ? sessionRatingSelected_BG2_mouseOver : sessionRatingSelected_BG2_mouseOff).LerpColor(t, enable);
            UIColor target_color3 = sessionRatingSelected_FG.LerpColor(t, enable);

            stop1.Color = target_color1;
            stop2.Color = target_color2;

            ((fg.Foreground as SolidColorBrush)!).Color = target_color3;
        }

        /// <summary>
        /// Hover step for a rating tile: both gradient stops get the same color, so the tile stays
        /// flat while hovered.
        /// </summary>
        private void SessionRatingHoverUpdate(AnimatedElement sender, MouseEventArgs e, bool over, float t, object[] args)
        {
            GradientStop stop1 = args[0] as GradientStop;
            GradientStop stop2 = args[1] as GradientStop;

            UIColor target_color = sessionRatingMouseOver.LerpColor(t, over);

            stop1!.Color = target_color;
            stop2!.Color = target_color;
        }

        /// <summary>
        /// Slides the cover, painted in the window's background color, across the check path. For
        /// value true the cover's left margin grows as t * 20 while its width shrinks: t = 0.5
        /// gives margin 10 and width 10, and t = 1 gives margin 20 and width 0, which reveals the
        /// whole check. For value false the same numbers run the other way and end with margin 0
        /// and width 20, hiding the check.
        /// </summary>
        private void AnimateCheckboxToggle(AnimatedElement sender, MouseButtonEventArgs e, float t, object[] args)
        {
            var checkbox_cover = args[0] as Border;
            var value = (bool)args[1];

            var cover_width = t * 20f;

            checkbox_cover!.Margin = new Thickness(value ? cover_width : 20 - cover_width, 0, 0, 0);
            checkbox_cover!.Width = value ? 20 - cover_width : cover_width;

            // Ticking consent also fades out the "(required)" hint if Send showed it, lowering its
            // alpha to 1 - t and clearing the flag at the last step.
            if (sender == check_consent_anim && consentErrorVisible)
            {
                var brush = (consentError.Foreground as SolidColorBrush)!;
                var color = brush.Color;
                color.ScA = 1f - t;
                brush.Color = color;
                if (t == 1f)
                    consentErrorVisible = false;
            }
        }

        private void OpenBugreportGuide()
        {
            Process.Start(new ProcessStartInfo { FileName = "https://launcher.example/wreckmpbugs", UseShellExecute = true });
        }

        /// <summary>
        /// The transparent title-bar rectangle drags the borderless window. DragMove is called only
        /// while the left button is down.
        /// </summary>
        private void appBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Runs its checks on every click. Each missing input is animated in over about six steps
        /// of 10 ms each: the hint's alpha rises to t, starting from the fully transparent color
        /// set in the markup, and the border grows to t * 2.
        /// </summary>
        private async void btn_send_Click(object sender, RoutedEventArgs e)
        {
            bool showSessionRatingBorder = goodGameplay == null;
            bool showConsentError = !consent_Value;

            for (float t = 0; t <= 1f; t += 0.2f)
            {
                // An indicator is faded in only when its input is missing and the indicator is not
                // already visible, so repeated clicks do not replay the animation.
                if (!consentErrorVisible && showConsentError)
                {
                    var brush = (consentError.Foreground as SolidColorBrush)!;
                    var color = brush.Color;
                    color.ScA = t;
                    brush.Color = color;
                }
                if(!sessionRatingBorderVisible && showSessionRatingBorder)
                    sessionRatingBorder.BorderThickness = new Thickness(t * 2f);
                await Task.Delay(10);
            }

            // The flags are set after the loop so the click handlers know to fade these indicators
            // back out.
            if (showConsentError)
                consentErrorVisible = true;
            if (showSessionRatingBorder)
                sessionRatingBorderVisible = true;

            // Any missing input keeps the window open with send still false.
            if (showConsentError || showSessionRatingBorder)
                return;

            send = true;
            CloseWindow();
        }

        /// <summary>
        /// Closes without touching send, so the caller sees false.
        /// </summary>
        private void btn_dontSend_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }
    }
}
