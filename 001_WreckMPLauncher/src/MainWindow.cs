using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WreckMPLauncher;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
}
