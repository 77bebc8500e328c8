/*
 * Runs hover and click transitions frame by frame, passing a progress amount to the element's
 * callbacks and waiting updateDelayMS between frames. The tick count is the transition length in
 * seconds divided by the frame time in seconds. Hover in counts up from 0 and hover out counts
 * down from 1. A click runs its transition first, with an ease-in over the first 0.2 s, and then
 * the click action.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace WreckMPLauncher
{
    public partial class AnimatedElement
    {
        /// <summary>
        /// async void, so the caller cannot await the transition; nothing runs when enableMouseOver
        /// is off.
        /// </summary>
        private async void mouseOver_Start(MouseEventArgs e)
        {
            if (enableMouseOver)
            {
                await mouseOver_Transition(e);
            }
        }

        private async void mouseOver_End(MouseEventArgs e)
        {
            if (enableMouseOver)
            {
                await mouseOver_Transition(e, false);
            }
        }

        private async Task mouseOver_Transition(MouseEventArgs e, bool over = true)
        {
            if (mouseOverTransitionUpdate != null)
            {
                // The cast drops any fraction, and a length shorter than one frame gives 0 ticks,
                // so the callback is never called.
                int ticks = (int)(mouseOverTransitionLength / (updateDelayMS / 1000f));

                float amountPerTick = 1f / ticks;
                // The amount is sent before it is stepped, so with 10 ticks hover in sends 0, 0.1,
                // ..., 0.9 and hover out sends 1, 0.9, ..., 0.1.
                float currentAmount = (over) ? 0 : 1f;

                for (int i = 0; i < ticks; i++)
                {
                    mouseOverTransitionUpdate(this, e, over, currentAmount, mouseOver_customArgs);
                    await Task.Delay(updateDelayMS);
                    currentAmount += (over) ? amountPerTick : -amountPerTick;
                }
            }
        }

        private async void mouseOver_Click(MouseButtonEventArgs e)
        {
            if (animateMouseClick)
            {
                await mouseClick_Transition(e);
            }

            // Because of the await above, the action waits for the whole click animation when
            // animateMouseClick is set.
            if (mouseClickAction != null)
            {
                mouseClickAction(this, e, mouseClick_customArgs);
            }
        }

        private async Task mouseClick_Transition(MouseButtonEventArgs e)
        {
            if (mouseClickAction_Update != null)
            {
                int ticks = (int)(mouseClickAnimationLength / (updateDelayMS / 1000f));
                // Holds the frame time in seconds, which is subtracted from the wait counter on
                // each tick.
                float tickDelayMS = updateDelayMS / 1000f;

                // Each increment is scaled by the share of the 0.2 s that has passed; with 10 ms
                // frames and 10 ticks the increments are 0, 0.005, 0.010, ..., so the last amount
                // sent is 0.005 × 36 = 0.18.
                float anim_wait_VSTART = 0.2f;
                float anim_wait_COUNTER = anim_wait_VSTART;
                float anim_amountPerTick = 1f / ticks;
                float currentAmount = 0;

                for (int i = 0; i < ticks; i++)
                {
                    mouseClickAction_Update(this, e, currentAmount, mouseClick_customArgs);
                    await Task.Delay(updateDelayMS);
                    currentAmount += (anim_wait_COUNTER > 0) ? ((anim_wait_VSTART - anim_wait_COUNTER) / anim_wait_VSTART) * anim_amountPerTick : anim_amountPerTick;
                    anim_wait_COUNTER -= tickDelayMS;
                }
            }
        }
    }
}
