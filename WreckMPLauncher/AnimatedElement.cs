/*
 * Drives hover and click animations for one element through its EventSource mouse events. Entering
 * or leaving starts an async frame loop that steps t from 0 to 1, blends each registered
 * SolidColorBrush and calls the hover callback, waiting updateDelayMS per frame. A press then
 * release without leaving counts as a click, which runs the click action and, if animateMouseClick
 * is set, a frame loop that feeds progress to the update callback.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;

namespace WreckMPLauncher
{
    public partial class AnimatedElement
    {
        public int updateDelayMS = 10;
        public Action<
          AnimatedElement,
          MouseEventArgs,
          bool,
          float,
          object[]
        > mouseOverTransitionUpdate;
        public bool enableMouseOver = true;
        public float mouseOverTransitionLength = 0.1f;
        /// <summary>
        /// Only entries whose brush is a SolidColorBrush are animated; other entries are skipped
        /// without notice.
        /// </summary>
        public AnimatedBrush[] mouseOver_animatedBrushes = new AnimatedBrush[0];
        public object[] mouseOver_customArgs;

        public EventSource eventSource;
        public Action<
          AnimatedElement,
          MouseButtonEventArgs,
          object[]
        > mouseClickAction;
        public Action<
          AnimatedElement,
          MouseButtonEventArgs,
          float,
          object[]
        > mouseClickAction_Update;

        public bool animateMouseClick;
        public float mouseClickAnimationLength = 0.1f;
        public object[] mouseClick_customArgs;

        /// <summary>
        /// Set by a press over the element and cleared by leaving or releasing, so a release counts
        /// as a click only if the press began here.
        /// </summary>
        private bool mouseDownOnElement;

        public AnimatedElement(
          EventSource eventSource,
          AnimateEvents setupAnimations
        )
        {
            this.eventSource = eventSource;
            if (setupAnimations.HasFlag(AnimateEvents.MouseOver))
            {
                eventSource.MouseEnter +=
                  EventSource_MouseEnter;

                eventSource.MouseLeave +=
                  EventSource_MouseLeave;
            }

            if (setupAnimations.HasFlag(AnimateEvents.MouseClick))
            {
                eventSource.MouseDown +=
                  this.EventSource_MouseDown;

                eventSource.MouseUp +=
                  this.EventSource_MouseUp;

                // This is a second MouseLeave handler, so with both flags set, leaving clears the
                // press and also starts the hover-out animation.
                eventSource.MouseLeave +=
                  this.EventSource_MouseLeave_Clickcheck;
            }
        }

        private void EventSource_MouseLeave_Clickcheck(object sender, MouseEventArgs e)
        {
            mouseDownOnElement = false;
        }

        private async void EventSource_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (mouseDownOnElement)
            {
                mouseDownOnElement = false;
                mouseClickAction?.Invoke(this, e, mouseClick_customArgs);
                // The action runs before the animation, so the frame loop does not delay it.
                if (animateMouseClick) await MouseClickEvent_Animated(e);
            }
        }

        private void EventSource_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownOnElement = true;
        }

        private async Task MouseClickEvent_Animated(MouseButtonEventArgs e)
        {
            float step =
              1 / (mouseClickAnimationLength * 1000 / updateDelayMS);
            for (float t = 0; t <= 1; t = MathF.Round(t + step, 5))
            {
                mouseClickAction_Update?.Invoke(
                  this,
                  e,
                  t,
                  mouseClick_customArgs
                );

                await Task.Delay(updateDelayMS);
            }
        }

        /// <summary>
        /// These handlers are async void because event handlers must return void; the awaits resume
        /// on the WPF dispatcher, so brushes are changed on the UI thread.
        /// </summary>
        private async void EventSource_MouseLeave(object sender, MouseEventArgs e)
        {
            await MouseHoverEvent(e, false);
        }

        private async void EventSource_MouseEnter(object sender, MouseEventArgs e)
        {
            await MouseHoverEvent(e, true);
        }

        private async Task MouseHoverEvent(MouseEventArgs e, bool over)
        {
            if (!enableMouseOver) return;
            // With 0.1 s and 10 ms, step is 1/(100/10) = 0.1, giving 11 frames at t = 0, 0.1, ...,
            // 1; rounding to five places keeps float drift from pushing the last step past 1 and
            // dropping the final frame.
            float step =
              1 / (mouseOverTransitionLength * 1000 / updateDelayMS);
            for (float t = 0; t <= 1; t = MathF.Round(t + step, 5))
            {
                // If the pointer has already reversed direction, jump to the end: this loop
                // renders one last frame and exits, leaving the opposite animation started by the
                // newer event to drive the brushes.
                if (over != eventSource.IsMouseOver) t = 1;
                for (int i = 0; i < mouseOver_animatedBrushes.Length; i++)
                {
                    var brushPair = mouseOver_animatedBrushes[i];
                    if (brushPair.brush is SolidColorBrush solidcolor)
                    {
                        solidcolor.Color =
                          brushPair.LerpColor(t, over);
                    }
                }

                mouseOverTransitionUpdate?.Invoke(
                  this,
                  e,
                  over,
                  t,
                  mouseOver_customArgs
                );

                await Task.Delay(updateDelayMS);
            }
        }
    }
}
