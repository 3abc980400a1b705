/*
 * Exposes general application settings to a settings panel by wrapping the reactive values held in
 * ApplicationConfigForDialog. Most are synchronized both ways, so edits in the panel write
 * straight into that config. The download folder goes one way only: the browse command writes the
 * chosen folder into the config, and the change then flows into FileDownloadLocation. Every
 * property and subscription is added to Disposable, so they end with the view model.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using LiveCharts.Configurations;
using Prism.Events;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AppGeneralSettingsPanelViewModel : ViewModelBase
    {
        public AppGeneralSettingsPanelViewModel(ApplicationDataModel data)
        {
            BrowseCommand = new ReactiveCommand();

            IsAutoReconnectEnabled = data.ApplicationConfigForDialog.IsAutoReconnectEnabled
                .ToReactivePropertyAsSynchronized(p => p.Value)
                .AddTo(Disposable);

            // The combo box index is turned into the enum by a plain cast, so the item order in
            // the view must follow the enum's numeric values.
            AutoReconnectSelectedIndex = data.ApplicationConfigForDialog.AutoReconnectDataDirection
                .ToReactivePropertyAsSynchronized(p => p.Value, x => (int)x, x => (DataSyncDirection)x)
                .AddTo(Disposable);

            IsShowTopMenu = data.ApplicationConfigForDialog.IsShowTopMenu
                .ToReactivePropertyAsSynchronized(p => p.Value)
                .AddTo(Disposable);

            FileDownloadLocation = data.ApplicationConfigForDialog.FileDownloadLocation
                .ToReactiveProperty()
                .AddTo(Disposable);

            // The same cast rule applies here, with DefaultSyncDirection in place of
            // DataSyncDirection.
            DefaultDirectionSelectedIndex = data.ApplicationConfigForDialog.DefaultDataSyncDirection
                .ToReactivePropertyAsSynchronized(p => p.Value, x => (int)x, x => (DefaultSyncDirection)x)
                .AddTo(Disposable);

            BrowseCommand.Subscribe(() =>
            {
                var folder = DmmFile.ShowFolderBrowserDialog();
                // A null result leaves the current location unchanged.
                if (folder is null) { return; }

                data.ApplicationConfigForDialog.FileDownloadLocation.Value = folder;
            }).AddTo(Disposable);
        }

        public ReactiveProperty<bool> IsAutoReconnectEnabled { get; }

        public ReactiveProperty<int> AutoReconnectSelectedIndex { get; }

        public ReactiveProperty<bool> IsShowTopMenu { get; }

        public ReactiveProperty<string> FileDownloadLocation { get; }

        public ReactiveProperty<int> DefaultDirectionSelectedIndex { get; }

        public ReactiveCommand BrowseCommand { get; }
    }
}
