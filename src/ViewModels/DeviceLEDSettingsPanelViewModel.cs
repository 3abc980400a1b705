/*
 * Binds the LED settings of the preset being edited: the unmute, mute and power-save colours as
 * combo box indices, plus the dimmer switch. Each is two-way synchronized with the dialog's
 * editing preset settings and released through Disposable. LEDColorBrushes holds one wrapped brush
 * per colour entry of those settings.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.State;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.ViewModels
{
    public class DeviceLEDSettingsPanelViewModel : ViewModelBase
    {
        public ReactiveProperty<int> UnmuteColorSelectedIndex { get; }

        public ReactiveProperty<int> MuteColorSelectedIndex { get; }

        public ReactiveProperty<int> PowerSaveModeColorSelectedIndex { get; }

        public ReactiveProperty<bool> IsLEDDimmerEnabled { get; }

        public BrushContainer[] LEDColorBrushes { get; }

        public DeviceLEDSettingsPanelViewModel(SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            var editingSystemPresetSettings = dialogStateModel.EditingSystemPresetSettings.Value;

            // LEDColorType converts to an index by plain cast both ways, so enum value 3 selects
            // item 3 and item 3 writes back value 3.
            UnmuteColorSelectedIndex = editingSystemPresetSettings.LEDUnmuteColor.ToReactivePropertyAsSynchronized(x => x.Value, x => (int)x, x => (LEDColorType)x).AddTo(Disposable);

            MuteColorSelectedIndex = editingSystemPresetSettings.LEDMuteColor.ToReactivePropertyAsSynchronized(x => x.Value, x => (int)x, x => (LEDColorType)x).AddTo(Disposable);

            PowerSaveModeColorSelectedIndex = editingSystemPresetSettings.LEDPowerSaveModeColor.ToReactivePropertyAsSynchronized(x => x.Value, x => (int)x, x => (LEDColorType)x).AddTo(Disposable);

            IsLEDDimmerEnabled = editingSystemPresetSettings.IsLEDDimmerEnabled.ToReactivePropertyAsSynchronized(x => x.Value).AddTo(Disposable);

            // Ordered by key so array positions follow key order. Unlike the synchronized
            // properties, this array is a snapshot taken at construction and is not added to
            // Disposable.
            LEDColorBrushes = editingSystemPresetSettings.LEDColorBrushes
                .OrderBy(pair => pair.Key)
                .Select(pair => (new BrushContainer { Value = pair.Value })).ToArray();
        }

        public class BrushContainer
        {
            public SolidColorBrush Value { get; set; } = new SolidColorBrush();
        }
    }
}
