/*
 * Starts a device search through the injected DeviceFindService when the dialog view model is
 * constructed.
 */
using DigitalMicrophoneManager.Models.Network;

namespace DigitalMicrophoneManager.ViewModels;

public class SyncOnlineDeviceDialogViewModel : DmmDialogViewModelBase
{
    public SyncOnlineDeviceDialogViewModel(DeviceFindService deviceFindService)
    {
        deviceFindService.FindAsync();
    }
}
