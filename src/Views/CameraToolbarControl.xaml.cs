/*
 * Loads the camera toolbar layout and adds no logic of its own.
 */
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views;

public partial class CameraToolbarControl : UserControl
{
    public CameraToolbarControl()
    {
        InitializeComponent();
    }
}
