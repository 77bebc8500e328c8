/*
 * Plays the application-wide "show" storyboard on Poster when the window's show handler runs; a
 * missing resource, or one that isn't a Storyboard, is skipped without error.
 */
using System.Windows;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Net.Security;
using System.Windows.Media.Effects;
using System.Security.Cryptography;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Web;

namespace WreckMPLauncher {
    public partial class MainWindow : Window {
        public bool animCompleted = false;

        void Window_Show(object? sender, RoutedEventArgs e) {
            var ent = Application.Current.Resources["show"] as Storyboard;
            if (ent != null) {
                // BeginStoryboard returns at once, without waiting for the animation to finish.
                Poster.BeginStoryboard(ent);
            }
        }
    }
}
