/*
 * Backs a utilities panel for the device selected when the view model is built. It shows that
 * device's serial number, name and firmware version. It lets the user pick a firmware .bin file
 * and upload it, check for and download the latest firmware, factory reset the device, and open
 * the firmware release notes. Every property and subscription is added to Disposable. Upload and
 * reset close the hosting dialog only if OnNavigatedTo has already stored a close callback.
 */
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Threading;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Resources;
using Prism.Regions;
using Prism.Services.Dialogs;
using Reactive.Bindings;

namespace DigitalMicrophoneManager.ViewModels;

public class DeviceUtilitiesSettingsPanelViewModel : ViewModelBase, INavigationAware
{
    /// <summary>
    /// Close callback taken from navigation parameters; while null, the successful upload and reset
    /// paths finish without closing the dialog.
    /// </summary>
    private Action<IDialogResult>? OnRequestClose;

    public ReactiveProperty<string> SerialNumberString { get; }
    public ReactiveProperty<string> DeviceNameString { get; }

    public ReactiveProperty<Visibility> FirmwareUpdateVisibility { get; }

    public ReactiveProperty<string> FirmwareVersionString { get; }
    public ReactiveProperty<string> FirmwareFileName { get; }
    public ReactiveProperty<string> FirmwarePath { get; } = new("");
    public ReactiveCommand UpdateCommand { get; }
    public ReactiveCommand BrowseCommand { get; } = new();
    public ReactiveCommand ResetCommand { get; } = new();
    public ReactiveCommand UpdateResearchCommand { get; } = new();

    public ReactiveCommand FWReleaseNoteOpenCommand { get; } = new();

    public DeviceUtilitiesSettingsPanelViewModel(EditorStateModel editorState, ApplicationInfo appInfo)
    {
        var currentDevice = editorState.CurrentSelectedDevice.Value;

        // Without a network service at construction, this is an unbound property with a null value
        // that never updates, even if a service appears later.
        SerialNumberString = currentDevice.NetworkService.Value?.SerialNumber.ToReactiveProperty("")
                             .AddTo(Disposable) ?? new ReactiveProperty<string>();
        DeviceNameString = currentDevice.SystemSettings.Value.DeviceName.ToReactiveProperty("")
            .AddTo(Disposable);

        // Hide the firmware update GUI if not connected.
        FirmwareUpdateVisibility = currentDevice.ConnectionState.Select(x =>
                x == DeviceConnectionState.ConnectedOnline ? Visibility.Visible : Visibility.Hidden)
            .ToReactiveProperty(Visibility.Visible).AddTo(Disposable);

        FirmwareVersionString = currentDevice.NetworkService.Value?.FirmwareVersion.Select(x => x.ToString())
            .ToReactiveProperty("").AddTo(Disposable) ?? new ReactiveProperty<string>("");

        FirmwareFileName = FirmwarePath.Select(x => Path.GetFileName(x) ?? "")
            .ToReactiveProperty("").AddTo(Disposable);

        // Enabled only when a path is set and the device has a network service; the service is
        // checked only when FirmwarePath changes.
        UpdateCommand = FirmwarePath
            .Select(x => !string.IsNullOrEmpty(x)
                         && currentDevice.NetworkService.Value != null)
            .ToReactiveCommand()
            .AddTo(Disposable);

        // Open the file dialog to set the path of the firmware.
        BrowseCommand.Subscribe(() =>
        {
            // The joined filter is "Firmware Update Files(*.bin)|*.bin"; a null path means the
            // dialog was cancelled, and the previous path is kept.
            var path = DmmFile.ShowOpenFileDialog(string.Join('|', "Firmware Update Files(*.bin)", "*.bin"));
            if (path == null)
            {
                return;
            }

            FirmwarePath.Value = path;
        }).AddTo(Disposable);

        // Only a successful upload force-disconnects the device and then closes the dialog with
        // Cancel; a failed upload leaves the panel open.
        UpdateCommand.Subscribe(async void () =>
        {
            var net = currentDevice.NetworkService.Value;
            if (net == null)
            {
                return;
            }

            if (await net.UploadFirmware(FirmwarePath.Value))
            {
                await currentDevice.DisconnectDevice(force: true);
                OnRequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
            }
        }).AddTo(Disposable);

        ResetCommand.Subscribe(async void (_) =>
        {
            var net = currentDevice.NetworkService.Value;
            if (net == null)
            {
                return;
            }

            // Anything other than an explicit Yes aborts before any command is sent.
            if (DmmMessageDialog.Show(DmmDialogMessage.FactoryResetMessage) != MessageBoxResult.Yes)
            {
                return;
            }

            DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.ProcessingMessage, async () =>
            {
                await net.SendFactoryResetCommand();

                // Dispatcher.Invoke runs the lambda on the UI thread and returns its Task, which
                // is awaited so the disconnect, dialog swap and close finish in order.
                await Application.Current.Dispatcher.Invoke<Task>(new Func<Task>(async () =>
                {
                    await currentDevice.DisconnectDevice(false);
                    DmmMessageDialog.ClearDialog();
                    DmmMessageDialog.Show(DmmDialogMessage.FactoryResetCompleteMessage);
                    OnRequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
                }));
            });
        }).AddTo(Disposable);


        UpdateResearchCommand.Subscribe(() =>
        {
            var net = currentDevice.NetworkService.Value;
            if (net == null)
            {
                return;
            }

            // A failed version check is sorted by message text: "NetworkTimedOut" shows the
            // timeout error, and anything else shows the download failure.
            try
            {
                if (net.IsLatestCurrentVersion())
                {
                    DmmMessageDialog.Show(DmmDialogMessage.CurrentVersionIsLatestMessage);
                    return;
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("NetworkTimedOut"))
                {
                    DmmMessageDialog.Show(DmmDialogMessage.NetworkTimedoutError);
                }
                else
                {
                    DmmMessageDialog.Show(DmmDialogMessage.DownloadFailedError);
                }

                return;
            }

            // Reached only when a newer version exists; a false result is reported the same way as
            // a failed check.
            if (!net.DownloadLatestVersion())
            {
                DmmMessageDialog.Show(DmmDialogMessage.DownloadFailedError);
                return;
            }

            DmmMessageDialog.Show(DmmDialogMessage.FWDownloadCompleteMessage);
        }).AddTo(Disposable);

        FWReleaseNoteOpenCommand.Subscribe(_ =>
        {
            // Passes the URL to the shell's start command with no console window, so the system's
            // default handler opens it.
            Process.Start(new ProcessStartInfo("cmd", $"/c start {appInfo.FWReleaseNoteUrl}") { CreateNoWindow = true });
        }).AddTo(Disposable);
    }


    void INavigationAware.OnNavigatedTo(NavigationContext navigationContext)
    {
        // A missing or wrongly typed parameter keeps any callback stored earlier.
        if (navigationContext.Parameters["OnRequestClose"] is not Action<IDialogResult> onRequestClose)
        {
            return;
        }

        OnRequestClose = onRequestClose;
    }

    bool INavigationAware.IsNavigationTarget(NavigationContext navigationContext)
    {
        // Always true, so Prism reuses this instance instead of creating a new one.
        return true;
    }

    void INavigationAware.OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
}
