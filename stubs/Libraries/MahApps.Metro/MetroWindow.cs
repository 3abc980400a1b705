// Stand-in for MahApps.Metro's MetroWindow (MahApps.Metro.Controls), written for this project.
// MainWindow and StartMenuWindow derive from it and use only what Window has.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls;

public class MetroWindow : Window
{
}
