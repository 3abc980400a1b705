/*
 * Code-behind for the create-project dialog; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views;

public partial class CreateProjectDialog
{
    public CreateProjectDialog()
    {
        InitializeComponent();
    }
}
