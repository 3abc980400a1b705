/*
 * A start menu window that closes itself when its view model publishes a close request through
 * Prism's event aggregator.
 */
using DigitalMicrophoneManager.ViewModels;
using MahApps.Metro.Controls;
using Prism.Events;

namespace DigitalMicrophoneManager.Views;

public partial class StartMenuWindow : MetroWindow
{
    public StartMenuWindow()
    {
        InitializeComponent();
        if (DataContext is not StartMenuWindowViewModel vm)
        {
            return;
        }

        // Close runs whenever the event is published; if the DataContext set by
        // InitializeComponent is not this view model, no subscription is made.
        vm.CloseWindowRequest.GetEvent<PubSubEvent>().Subscribe(Close);
    }
}
