/*
 * Wraps either a UIElement or a ContentElement behind one set of mouse events and an IsMouseOver
 * check, so AnimatedElement can attach to both kinds of element. Implicit conversions let callers
 * pass either element where an EventSource is expected, and every member forwards to option1 when
 * it is set and otherwise to option2.
 */
using System.Windows;
using System.Windows.Input;

namespace WreckMPLauncher
{
    public struct EventSource
    {
        /// <summary>
        /// Exactly one of these is expected to be set; if option1 is null every member goes to
        /// option2, so a default EventSource with neither set throws a NullReferenceException on
        /// first use.
        /// </summary>
        public UIElement option1;
        public ContentElement option2;

        public static implicit operator EventSource(UIElement element)
        {
            return new EventSource { option1 = element };
        }
        public static implicit operator EventSource(ContentElement element)
        {
            return new EventSource { option2 = element };
        }

        /// <summary>
        /// AnimatedElement reads this on each hover frame to tell whether the pointer has since
        /// left or re-entered.
        /// </summary>
        public bool IsMouseOver =>
          option1 == null ?
          option2.IsMouseOver : option1.IsMouseOver;

        /// <summary>
        /// The custom accessors keep no handler list of their own; handlers live on the wrapped
        /// element, so a copy of this struct that wraps the same element can remove a handler that
        /// another copy added.
        /// </summary>
        public event MouseEventHandler MouseEnter
        {
            add
            {
                if (option1 != null)
                {
                    option1.MouseEnter += value;
                }
                else
                {
                    option2.MouseEnter += value;
                }
            }
            remove
            {
                if (option1 != null)
                {
                    option1.MouseEnter -= value;
                }
                else
                {
                    option2.MouseEnter -= value;
                }
            }
        }

        public event MouseEventHandler MouseLeave
        {
            add
            {
                if (option1 != null)
                {
                    option1.MouseLeave += value;
                }
                else
                {
                    option2.MouseLeave += value;
                }
            }
            remove
            {
                if (option1 != null)
                {
                    option1.MouseLeave -= value;
                }
                else
                {
                    option2.MouseLeave -= value;
                }
            }
        }
        public event MouseButtonEventHandler MouseDown
        {
            add
            {
                if (option1 != null)
                {
                    option1.MouseDown += value;
                }
                else
                {
                    option2.MouseDown += value;
                }
            }
            remove
            {
                if (option1 != null)
                {
                    option1.MouseDown -= value;
                }
                else
                {
                    option2.MouseDown -= value;
                }
            }
        }
        public event MouseButtonEventHandler MouseUp
        {
            add
            {
                if (option1 != null)
                {
                    option1.MouseUp += value;
                }
                else
                {
                    option2.MouseUp += value;
                }
            }
            remove
            {
                if (option1 != null)
                {
                    option1.MouseUp -= value;
                }
                else
                {
                    option2.MouseUp -= value;
                }
            }
        }
    }
}
