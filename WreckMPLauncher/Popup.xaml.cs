/*
 * Builds a message window with one icon and one set of buttons, and returns the user's choice. The
 * window is added to the launcher's Popups panel when both the panel and the launcher exist;
 * otherwise it is shown as a modal window. Either way, the call waits on the window's task before
 * reading its decision.
 */
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WreckMPLauncher {
    public partial class Popup : Window {
        /// <summary>
        /// text must be a TextBlock, which is cloned, or a string; any other type fails the cast.
        /// </summary>
        public static async Task<bool> Show(object text, PopupButton button = PopupButton.Ok, PopupIcon icon = PopupIcon.Info, bool bringToForeground = false) {
            var popup = new Popup();
            popup.TextContent.Text = null;
            popup.TextContent.Inlines.Clear();
            if (text is TextBlock)
                popup.TextContent.Inlines.Add(new InlineUIContainer((TextBlock)((TextBlock)text).Clone()));
            else
                popup.TextContent.Inlines.Add((string)text);
            // A window can only own others once it has been shown, which the launcher hasn't while
            // the Login window raises popups.
            if (MainLauncher.Instance != null && PresentationSource.FromVisual(MainLauncher.Instance) != null)
                popup.Owner = MainLauncher.Instance;
            else
                popup.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The popup is topmost only when the caller asks to bring it forward.
            popup.Topmost = bringToForeground;

            Storyboard? symbol = null;
            switch (icon) {
                case PopupIcon.Info:
                    popup.IconContainer.Source = (ImageSource)resMgr.GetObject("info")!;
                    symbol = (Storyboard)Application.Current.Resources["infosymbol"];
                    break;
                case PopupIcon.Warning:
                    popup.IconContainer.Source = (ImageSource)resMgr.GetObject("warning")!;
                    // The warning icon is capped at the window's size minus 40 in each direction.
                    popup.IconContainer.MaxWidth = popup.Width - 40;
                    popup.IconContainer.MaxHeight = popup.Height - 40;
                    symbol = (Storyboard)Application.Current.Resources["warningsymbol"];
                    break;
                case PopupIcon.Error:
                    popup.IconContainer.Source = (ImageSource)resMgr.GetObject("error")!;
                    symbol = (Storyboard)Application.Current.Resources["errsymbol"];
                    break;
            }

            // The button sets are tested from the largest down, so a value holding the bits of
            // several sets takes the first branch it matches.
            if ((button & PopupButton.YesNoCancel) == (PopupButton.YesNoCancel)) {
                // YesNoCancel shows only Yes and No; Cancel is hidden as well.
                popup.OkButton.Visibility = Visibility.Hidden;
                popup.InputText.Visibility = Visibility.Hidden;
                popup.CancelButton.Visibility = Visibility.Hidden;
                popup.NoButton.IsFinal = false;
                popup.YesButton.IsFinal = false;

                popup.YesButton.Visibility = Visibility.Visible;
                popup.NoButton.Visibility = Visibility.Visible;

                // In every set, the first button shown starts as the active one.
                popup.YesButton.Active = true;
                popup.NoButton.Active = false;
            } else if ((button & PopupButton.YesCancel) == (PopupButton.YesCancel)) {
                popup.OkButton.Visibility = Visibility.Hidden;
                popup.InputText.Visibility = Visibility.Hidden;
                popup.NoButton.Visibility = Visibility.Hidden;
                popup.CancelButton.IsFinal = false;
                popup.YesButton.IsFinal = false;

                popup.YesButton.Visibility = Visibility.Visible;
                popup.CancelButton.Visibility = Visibility.Visible;

                popup.YesButton.Active = true;
                popup.CancelButton.Active = false;
            } else if ((button & PopupButton.OkCancel) == (PopupButton.OkCancel)) {
                popup.NoButton.Visibility = Visibility.Hidden;
                popup.InputText.Visibility = Visibility.Hidden;
                popup.YesButton.Visibility = Visibility.Hidden;
                popup.CancelButton.IsFinal = false;
                popup.OkButton.IsFinal = false;

                popup.OkButton.Visibility = Visibility.Visible;
                popup.CancelButton.Visibility = Visibility.Visible;

                popup.OkButton.Active = true;
                popup.CancelButton.Active = false;
            } else {
                popup.YesButton.Visibility = Visibility.Hidden;
                popup.NoButton.Visibility = Visibility.Hidden;
                popup.InputText.Visibility = Visibility.Hidden;
                popup.CancelButton.Visibility = Visibility.Hidden;
                popup.OkButton.IsFinal = false;

                popup.OkButton.Visibility = Visibility.Visible;

                popup.OkButton.Active = true;
            }

            if (Popups != null && MainLauncher.Instance != null) {
                // The first popup added to the panel removes the launcher from the taskbar.
                if (Popups.Children.Count == 0)
                    await Popups.Dispatcher.InvokeAsync(() => MainLauncher.Instance.ShowInTaskbar = false);
                await Popups.Dispatcher.InvokeAsync(() => Popups.Children.Add(popup));
            } else
                popup.ShowDialog();

            // The wait runs on a pool thread, so the calling thread is free while the popup's task
            // is pending.
            await Task.Run(() => popup.task.Wait());
            return popup.decision;
        }
    }
}
