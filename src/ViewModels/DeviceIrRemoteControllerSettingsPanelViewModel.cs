/*
 * Exposes the three infrared remote control switches of the preset being edited in the settings
 * dialog. Each flag is a two-way synchronized ReactiveProperty over the matching value in the
 * dialog's editing preset settings, read once in the constructor and released through Disposable.
 */
using DigitalMicrophoneManager.Models.State;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels
{
    public class DeviceIrRemoteControllerSettingsPanelViewModel : ViewModelBase
    {
        public ReactiveProperty<bool> IsMuteEnabled { get; }

        public ReactiveProperty<bool> IsPowerSaveModeEnabled { get; }

        public ReactiveProperty<bool> IsPresetChangeEnabled { get; }

        public DeviceIrRemoteControllerSettingsPanelViewModel(SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            var editingSystemPresetSettings = dialogStateModel.EditingSystemPresetSettings.Value;

            IsMuteEnabled = editingSystemPresetSettings.IsRemoteControlMuteEnabled.ToReactivePropertyAsSynchronized(x => x.Value).AddTo(Disposable);

            IsPowerSaveModeEnabled = editingSystemPresetSettings.IsRemoteControlPowerEnabled.ToReactivePropertyAsSynchronized(x => x.Value).AddTo(Disposable);

            IsPresetChangeEnabled = editingSystemPresetSettings.IsRemoteControlPresetChangeEnabled.ToReactivePropertyAsSynchronized(x => x.Value).AddTo(Disposable);
        }
    }
}
