/*
 * Binds the general settings page of the settings dialog to the device being edited. The
 * constructor reads three things once: the selected device's setup data, the dialog's editing
 * system settings and its editing preset settings. It then wraps each editable value in a two-way
 * synchronized ReactiveProperty, converting enums to combo box indices and integers to text where
 * needed. Every synchronized property is added to Disposable, so disposing the view model ends the
 * links back to the model. The enable flags for the link group and GPI camera control come from
 * firmware compatibility and are computed only at construction, so they do not follow later
 * changes.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX;
using DigitalMicrophoneManager.Models.SettingParameters;
using DigitalMicrophoneManager.Models.State;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.ViewModels
{
    public class DeviceGeneralSettingsPanelViewModel : ViewModelBase
    {
        /// <remarks>ビュー再構築時の無駄な再バインディングを避けるためにプロパティ化</remarks>
        public IReadOnlyList<BrushContainer> DeviceColorBrushes { get; set; } = new List<BrushContainer>();

        public ReactiveProperty<string> DeviceName { get; }

        [DeviceIdValidation]
        public ReactiveProperty<string> DeviceIDString { get; }

        public ReactiveProperty<int> DeviceColorSelectedIndex { get; }

        public ReactiveProperty<bool> IsPresetLinkEnabled { get; }

        public ReactiveProperty<bool> IsMuteLinkEnabled { get; }

        public ReactiveProperty<bool> IsPowerSaveModeLinkEnabled { get; }

        [DeviceLinkGroupValidation]
        public ReactiveProperty<string> DeviceLinkGroupString { get; } = new ReactiveProperty<string>(string.Empty);

        ///<summary>対応するハードウェアでは設定の必要がないのでViewで非表示または無効にする</summary>
        public ReactiveProperty<bool> IsDeviceLinkGroupEnabled { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<int> GPISettingPort1SelectedIndex { get; }

        public ReactiveProperty<int> GPISettingPort2SelectedIndex { get; }

        public ReactiveProperty<bool> IsGPICameraControlSelectable { get; } = new ReactiveProperty<bool>();

        public DeviceGeneralSettingsPanelViewModel(EditorStateModel stateModel, SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            var ZALNENIXDeviceModel = stateModel.CurrentSelectedDevice.Value.DeviceSetupData.Value;
            var editingSystemSettings = dialogStateModel.EditingSystemSettings.Value;
            var editingSystemPresetSettings = dialogStateModel.EditingSystemPresetSettings.Value;
            _ = ParametricCompatibleFWverTable.Instance;

            // Sorts the device's brush dictionary by key so list positions follow key order rather
            // than dictionary enumeration order, then wraps each brush; the list is built once
            // here.
            DeviceColorBrushes = ZALNENIXDeviceModel.DeviceColorBrushes
                .OrderBy(pair => pair.Key)
                .Select(pair => new BrushContainer { Value = pair.Value })
                .ToList();

            DeviceName = editingSystemSettings.DeviceName.ToReactivePropertyAsSynchronized(x => x.Value).AddTo(Disposable);

            // Text edits are parsed with int.Parse back into DeviceId. Because
            // ignoreValidationErrorValue is true, text that fails the DeviceIdValidation attribute
            // stays in the view and is not written to the model. IgnoreInitialValidationError
            // keeps a bad starting value from being flagged until the user edits it.
            DeviceIDString = editingSystemSettings.DeviceId.ToReactivePropertyAsSynchronized(x => x.Value, x => x.ToString(), x => int.Parse(x), mode: ReactivePropertyMode.IgnoreInitialValidationError, ignoreValidationErrorValue: true).SetValidateAttribute(() => DeviceIDString).AddTo(Disposable);

            // Index and enum convert by plain cast both ways, so enum value 2 selects item 2. The
            // colour type is read from the dialog state, not from the editing system settings.
            DeviceColorSelectedIndex = dialogStateModel.DeviceColorType.ToReactivePropertyAsSynchronized(x => x.Value, x => (int)x, x => (DeviceColorType)x).AddTo(Disposable);

            IsPresetLinkEnabled = editingSystemSettings.CommandLinkPresetSettingsEnabled.ToReactivePropertyAsSynchronized(x => x.Value).AddTo(Disposable);

            IsMuteLinkEnabled = editingSystemSettings.CommandLinkMuteSettingsEnabled.ToReactivePropertyAsSynchronized(x => x.Value).AddTo(Disposable);

            IsPowerSaveModeLinkEnabled = editingSystemSettings.CommandLinkPowerSettingsEnabled.ToReactivePropertyAsSynchronized(x => x.Value).AddTo(Disposable);

            // Uses the same parse and validation path as the device ID but without
            // IgnoreInitialValidationError, so an initial link group that fails its attribute is
            // reported at once.
            DeviceLinkGroupString = editingSystemSettings.DeviceLinkGroup.ToReactivePropertyAsSynchronized(p => p.Value, x => x.ToString(), x => int.Parse(x), ignoreValidationErrorValue: true).SetValidateAttribute(() => DeviceLinkGroupString).AddTo(Disposable);

            GPISettingPort1SelectedIndex = editingSystemPresetSettings.GpiPortSettingPort1.ToReactivePropertyAsSynchronized(x => x.Value, x => (int)x, x => (GPIPortSetting)x).AddTo(Disposable);

            GPISettingPort2SelectedIndex = editingSystemPresetSettings.GpiPortSettingPort2.ToReactivePropertyAsSynchronized(x => x.Value, x => (int)x, x => (GPIPortSetting)x).AddTo(Disposable);

            // Evaluated once at construction; later compatibility changes do not update this flag.
            IsDeviceLinkGroupEnabled.Value = FirmwareAppCompatibilityAnalyzer.SetEnableAttribute(() => editingSystemSettings.DeviceLinkGroup);

            IsGPICameraControlSelectable.Value = FirmwareAppCompatibilityAnalyzer.SetEnableAttribute(() => editingSystemPresetSettings.GpiPortSettingPort1);
            IsGPICameraControlSelectable.Value = FirmwareAppCompatibilityAnalyzer.SetEnableAttribute(() => editingSystemPresetSettings.GpiPortSettingPort2);
        }

        public class BrushContainer
        {
            public SolidColorBrush Value { get; set; } = new SolidColorBrush();
        }
    }
}
