using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace WreckMPLauncher {
    /// <summary>
    /// The dialog behind Popup.Show: a choice button sets the decision (Yes and OK are true) and
    /// closes the window; however the window closes, task ends with the decision.
    /// </summary>
    public partial class Popup : Window {
        /// <summary>
        /// An in-window host for popups. Nothing fills it: a Window can't be a child of a panel,
        /// so Show takes its dialog path.
        /// </summary>
        public static Panel Popups;

        static readonly PopupImages resMgr = new PopupImages();

        readonly TaskCompletionSource<bool> closed = new TaskCompletionSource<bool>();
        public bool decision = false;
        public Task task => closed.Task;

        public Popup() {
            InitializeComponent();
            Closed += (s, e) => closed.TrySetResult(decision);
            AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler((s, e) => RemoteServer.OpenForeignPageInBrowser(e.Uri.AbsoluteUri)));
        }

        private void Choice_Click(object sender, RoutedEventArgs e) {
            var button = (PopupChoiceButton)sender;
            if (button.IsFinal)
                return;
            button.IsFinal = true;
            decision = button == YesButton || button == OkButton;
            Close();
        }
    }

    /// <summary>
    /// A popup's choice. IsFinal is set once it has been chosen, so a second click does nothing;
    /// Active marks the default choice, taken by Enter.
    /// </summary>
    public class PopupChoiceButton : Button {
        public bool IsFinal { get; set; }

        public bool Active {
            get { return IsDefault; }
            set { IsDefault = value; }
        }
    }

    /// <summary>
    /// The popup icons by name ("info", "warning", "error"). The art is missing: each is a blank
    /// placeholder image kept in Resources.
    /// </summary>
    class PopupImages {
        public object GetObject(string name) {
            return new BitmapImage(new Uri($"pack://application:,,,/Resources/{name}.png"));
        }
    }

    static class TextBlockExtensions {
        /// <summary>
        /// A deep copy of the text block through XAML, so the copy can sit in another tree.
        /// </summary>
        public static object Clone(this TextBlock textBlock) {
            return XamlReader.Parse(XamlWriter.Save(textBlock));
        }
    }
}
