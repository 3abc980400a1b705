/*
 * Code-behind that turns beam toolbar mouse events into calls on its view model. Pressing the beam
 * or camera toggle first takes an undo snapshot, except while the audio toggle is on. Leaving the
 * error indicator clears it, and moving the pointer over or off a device-name menu item reports
 * that device. Every call goes through the view model captured in the constructor.
 */
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;
using DigitalMicrophoneManager.Extensions;

namespace DigitalMicrophoneManager.Views;

public partial class BeamMenuToolbarControl : UserControl
{
    /// <summary>
    /// Stays null when the DataContext is not a BeamMenuToolbarControlViewModel, and every handler
    /// then does nothing because of the null-conditional calls.
    /// </summary>
    private BeamMenuToolbarControlViewModel? _vm;

    public BeamMenuToolbarControl()
    {
        InitializeComponent();
        if (DataContext is not BeamMenuToolbarControlViewModel vm)
        {
            return;
        }
        _vm = vm;
    }

    /// <summary>
    /// PreviewMouseUp tunnels before the toggle's own click handling, so IsChecked still shows the
    /// state from before this click. A snapshot is taken only when the button is about to go from
    /// unchecked to checked.
    /// </summary>
    private void BeamButton_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (AudioButton.IsChecked == true)
        {
            return;
        }

        if (BeamButton.IsChecked == false)
        {
            _vm?.TakeUndoSnapshotCommand.Execute();
        }
    }

    private void CameraButton_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (AudioButton.IsChecked == true)
        {
            return;
        }

        if (CameraButton.IsChecked == false)
        {
            _vm?.TakeUndoSnapshotCommand.Execute();
        }
    }

    private void ErrorIndicator_OnMouseLeave(object sender, MouseEventArgs e)
    {
        _vm?.ClearErrorIndicateCommand.Execute();
    }

    /// <summary>
    /// The hovered menu item's CommandParameter carries the device model, and items without one are
    /// ignored.
    /// </summary>
    private void DeviceNameMenu_OnMouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is not MenuItem menuItem)
        {
            return;
        }

        if (menuItem.CommandParameter is ZALNENIXDeviceDataModel item)
        {
            _vm?.MouseHoveredDeviceChangedCommand.Execute(item);
        }
    }

    private void DeviceNameMenu_OnMouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is not MenuItem menuItem)
        {
            return;
        }

        // The leave handler passes the same device model that the enter handler reported, so the
        // view model can match the hover-out to that device.
        if (menuItem.CommandParameter is ZALNENIXDeviceDataModel item)
        {
            _vm?.MouseHoverOutCommand.Execute(item);
        }
    }
}
