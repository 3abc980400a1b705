/*
 * Exposes a settings dialog's device logging options: an on/off flag, the log destination as a
 * list index, a visibility derived from the flag, and a command that saves the device's log to a
 * local file. The flag and the index are two-way synchronized with the dialog state model's
 * editing system settings, so edits write straight back to that model. When a device is selected
 * at construction, the download command can run only while that device is connected online. Every
 * subscription is added to Disposable.
 */
using DigitalMicrophoneManager.Models.State;
using DigitalMicrophoneManager.Enums;
using Microsoft.Win32;
using DigitalMicrophoneManager.Models;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Linq;
using Reactive.Bindings;
using System.Windows;
using System.IO;
using System.Net.Http;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json.Linq;
using System.Linq;
using DigitalMicrophoneManager.Models.Network;

namespace DigitalMicrophoneManager.ViewModels
{
    public class DeviceLoggingSettingsPanelViewModel : ViewModelBase
    {
        public ReactiveProperty<bool> IsLoggingEnabled { get; }

        public ReactiveProperty<int> DestinationSelectedIndex { get; }

        public ReactiveProperty<Visibility> LoggingVisibility { get; }

        public ReactiveCommand LogFileDownloadCommand { get; }

        public DeviceLoggingSettingsPanelViewModel(SettingsAndMaintenanceDialogStateModel dialogStateModel, EditorStateModel editorStateModel)
        {
            ReactivePropertySlim<ZALNENIXDeviceDataModel> currentDevice = editorStateModel.CurrentSelectedDevice;

            IsLoggingEnabled = dialogStateModel.EditingSystemSettings.Value.IsLoggingEnabled
                .ToReactivePropertyAsSynchronized(x => x.Value)
                .AddTo(Disposable);

            // Index 0 maps to Internal and index 1 to Syslog in both directions; any other enum
            // value or index throws ArgumentException.
            DestinationSelectedIndex = dialogStateModel.EditingSystemSettings.Value.LogDestination
                .ToReactivePropertyAsSynchronized(x => x.Value,
                x =>
                {
                    return x switch
                    {
                        LogDestination.Internal => 0,
                        LogDestination.Syslog => 1,
                        _ => throw new ArgumentException(),
                    };
                },
                x =>
                {
                    return x switch
                    {
                        0 => LogDestination.Internal,
                        1 => LogDestination.Syslog,
                        _ => throw new ArgumentException(),
                    };
                })
                .AddTo(Disposable);

            // This is one-way, driven only by the model flag; Hidden still reserves the controls'
            // layout space when logging is off.
            LoggingVisibility = dialogStateModel.EditingSystemSettings.Value.IsLoggingEnabled
                .Select(x => x ? Visibility.Visible : Visibility.Hidden)
                .ToReactiveProperty()
                .AddTo(Disposable);

            // The selected device is read only once here; with no device, a plain ReactiveCommand
            // is created that stays executable, and later selection changes do not rebind it.
            if (currentDevice.Value != null)
            {
                LogFileDownloadCommand = currentDevice.Value.ConnectionState.Select(x => x == DeviceConnectionState.ConnectedOnline).ToReactiveCommand().AddTo(Disposable);
            }
            else
            {
                LogFileDownloadCommand = new ReactiveCommand();
            }
            LogFileDownloadCommand.Subscribe(
                async () =>
                {
                    // This yields "Log Files(*.log)|*.log", a description and pattern pair in save
                    // dialog filter format.
                    string filter = string.Join('|', new string[] { "Log Files(*.log)", "*.log" });
                    string? logPath = DmmFile.ShowSaveFileDialog(filter, "system.log");
                    if (logPath == null)
                    {
                        return;
                    }

                    // The device is resolved again when the command runs, through the
                    // EditorStateModel singleton rather than the constructor argument.
                    IATNDDeviceNetworkService? downloader = EditorStateModel.Instance?.CurrentSelectedDevice.Value?.NetworkService.Value;
                    if (downloader == null)
                    {
                        return;
                    }

                    var logData = await downloader.HTTPDownloadLogAsync();
                    if (logData == null)
                    {
                        return;
                    }

                    // Creates the file or overwrites an existing file with the downloaded text.
                    File.WriteAllText(logPath, logData.Value);
                })
                .AddTo(Disposable);
        }
    }
}
