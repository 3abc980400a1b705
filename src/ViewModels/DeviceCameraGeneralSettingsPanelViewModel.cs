/*
 * Exposes the camera-related preset and system settings being edited in the settings dialog to a
 * WPF view as reactive properties and commands. Flags, selected indices and IP addresses are
 * two-way synchronized with the editing models. The two delay settings are one-way text
 * projections in seconds, and only their apply commands write back, after rounding and clamping.
 * Port numbers sync as text, and text that fails validation is not written back. Row heights
 * follow the enable flags, and every subscription is tied to Disposable.
 */
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.State;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Net;
using System.Reactive.Linq;
using System.Windows;

namespace DigitalMicrophoneManager.ViewModels;

public class DeviceCameraGeneralSettingsPanelViewModel : ViewModelBase
{
    public DeviceCameraGeneralSettingsPanelViewModel(SettingsAndMaintenanceDialogStateModel dialogStateModel)
    {
        // The editing models are read once here, so this view model stays bound to the objects
        // current at construction even if the dialog later replaces them.
        var setting = dialogStateModel.EditingSystemPresetSettings.Value;

        // システム設定
        var cs = dialogStateModel.EditingSystemSettings.Value;

        #region TimeToRecallCameraPresetプロパティ

        // Milliseconds become seconds text with one decimal, e.g. 1500 becomes "1.5". Typing does
        // not touch the setting until TimeToRecallCameraPresetApplyCommand runs.
        TimeToRecallCameraPreset = setting.TimeToRecallCameraPreset
            .Select(x => (x / 1000.0).ToString("0.0"))
            .ToReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .SetValidateAttribute(() => TimeToRecallCameraPreset)
            .AddTo(Disposable);

        #endregion

        #region IsSilenceSettingEnabledプロパティ

        // Two-way: toggling in the view writes IsSilenceSettingEnable, and model changes update
        // the view.
        IsSilenceSettingEnabled = setting.IsSilenceSettingEnable
            .ToReactivePropertyAsSynchronized(p => p.Value,
                mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .AddTo(Disposable);
        #endregion

        #region SilenceSettingGridHightプロパティ

        // A 40-pixel row when silence is enabled; height 0 collapses the row entirely.
        SilenceSettingGridHight = setting.IsSilenceSettingEnable
            .Select(x => x ? new GridLength(40) : new GridLength(0))
            .ToReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .AddTo(Disposable);

        #endregion

        #region Device1IPSettingGridHightプロパティ

        // The camera 1 address row is shown only while Camera1Enable is true, and this tracks
        // later toggles of that flag.
        Device1IPSettingGridHight = cs.Camera1Enable
            .Select(x => x ? new GridLength(40) : new GridLength(0))
            .ToReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .AddTo(Disposable);

        #endregion

        #region Device2IPSettingGridHightプロパティ

        Device2IPSettingGridHight = cs.Camera2Enable
            .Select(x => x ? new GridLength(40) : new GridLength(0))
            .ToReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .AddTo(Disposable);

        #endregion

        #region DefaultCameraPositionMenuプロパティ

        DefaultCameraPositionSelectedIndex = setting.DefaultCameraPosition
            .ToReactivePropertyAsSynchronized(p => p.Value,
                mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .AddTo(Disposable);

        #endregion

        #region CameraProtocolプロパティ

        // The protocol index binds to the camera 1 protocol field.
        CameraProtocolSelectedIndex = cs.Camera1Protocol
            .ToReactivePropertyAsSynchronized(p => p.Value,
                mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .AddTo(Disposable);

        #endregion

        #region TimeToGoBackHomeプロパティ

        // Same seconds projection as the recall delay, e.g. 30000 becomes "30.0"; only
        // TimeToGoBackHomeApplyCommand writes back.
        TimeToGoBackHome = setting.TimeToGoBackHome
            .Select(x => (x / 1000.0).ToString("0.0"))
            .ToReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .SetValidateAttribute(() => TimeToGoBackHome)
            .AddTo(Disposable);

        #endregion

        #region IsCamera1Enabledプロパティ

        IsCamera1Enabled = cs.Camera1Enable
            .ToReactivePropertyAsSynchronized(p => p.Value,
                mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .AddTo(Disposable);

        #endregion

        #region Camera1IpAddressプロパティ

        // Two-way binding; the NotNullValidation attribute flags a null address as an error in the
        // view.
        Camera1IpAddress = cs.Camera1IpAddress
            .ToReactivePropertyAsSynchronized(p => p.Value,
                mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .SetValidateAttribute(() => Camera1IpAddress)
            .AddTo(Disposable);

        #endregion

        #region IsCamera2Enabledプロパティ

        IsCamera2Enabled = cs.Camera2Enable
            .ToReactivePropertyAsSynchronized(p => p.Value,
                mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .AddTo(Disposable);

        #endregion

        #region Camera2IpAddressプロパティ

        Camera2IpAddress = cs.Camera2IpAddress
            .ToReactivePropertyAsSynchronized(p => p.Value,
                mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
            .SetValidateAttribute(() => Camera2IpAddress)
            .AddTo(Disposable);

        #endregion

        #region Camera1PortNumberプロパティ

        // A stored -1 is shown as empty text. Text goes back through int.Parse only when it passes
        // validation: "8080" stores 8080, while "" fails IntValidation and leaves the model at its
        // old value. IgnoreInitialValidationError keeps an empty starting field from showing an
        // error at once.
        Camera1PortNumber = cs.Camera1PortNumber
            .ToReactivePropertyAsSynchronized(p => p.Value,
                x => x == -1 ? "" : x.ToString(), x => int.Parse(x),
                mode: ReactivePropertyMode.IgnoreInitialValidationError,
                ignoreValidationErrorValue: true)
            .SetValidateAttribute(() => Camera1PortNumber)
            .AddTo(Disposable);

        #endregion

        #region Camera2PortNumberプロパティ

        Camera2PortNumber = cs.Camera2PortNumber
            .ToReactivePropertyAsSynchronized(p => p.Value,
                x => x == -1 ? "" : x.ToString(), x => int.Parse(x),
                mode: ReactivePropertyMode.IgnoreInitialValidationError,
                ignoreValidationErrorValue: true)
            .SetValidateAttribute(() => Camera2PortNumber)
            .AddTo(Disposable);

        #endregion

        #region TimeToRecallCameraPresetApplyCommandコマンド

        // Can execute only while the typed text has no validation errors.
        TimeToRecallCameraPresetApplyCommand = TimeToRecallCameraPreset.ObserveHasErrors.Inverse().ToReactiveCommand()
            .WithSubscribe(() =>
            {
                // Text that does not parse writes nothing, but the ForceNotify below still runs.
                if (double.TryParse(TimeToRecallCameraPreset.Value, out var value))
                {
                    // 0.5 刻みでクランプ
                    value = value.RoundPoint5Steps();

                    // Seconds to milliseconds, held to 500–10000. Typing "0" passes validation but
                    // is stored as 500, and anything above 10 s is capped at 10000.
                    var param = (int)Math.Clamp(value * 1000, 500, 10000);

                    setting.TimeToRecallCameraPreset.Value = param;
                }

                // Republishes the stored value even when it did not change, so the text is
                // reformatted. Typing "0.2" while 500 is stored leaves the value at 500 and
                // returns the text to "0.5".
                setting.TimeToRecallCameraPreset.ForceNotify();
            })
            .AddTo(Disposable);

        #endregion

        #region TimeToGoBackHomeApplyCommandコマンド

        TimeToGoBackHomeApplyCommand = TimeToGoBackHome.ObserveHasErrors.Inverse().ToReactiveCommand()
            .WithSubscribe(() =>
            {
                if (double.TryParse(TimeToGoBackHome.Value, out var value))
                {
                    // 0.5 刻みでクランプ
                    value = value.RoundPoint5Steps();

                    // Upper bound 100000 ms (100 s), matching the 0–100 validation range on the
                    // text; the lower bound is again 500 ms.
                    var param = (int)Math.Clamp(value * 1000, 500, 100000);

                    setting.TimeToGoBackHome.Value = param;
                }

                // Resets the text to the stored value's formatted form even when clamping left it
                // unchanged.
                setting.TimeToGoBackHome.ForceNotify();
            })
            .AddTo(Disposable);

        #endregion

        #region Camera1PortNumberApplyCommandコマンド

        // Enablement follows the port text's validity; the port value itself reaches the model
        // through the synchronized binding above.
        Camera1PortNumberApplyCommand = Camera1PortNumber.ObserveHasErrors.Inverse().ToReactiveCommand()
            .WithSubscribe(() =>
            {
            })
            .AddTo(Disposable);

        #endregion

        #region Camera2PortNumberApplyCommandコマンド

        Camera2PortNumberApplyCommand = Camera2PortNumber.ObserveHasErrors.Inverse().ToReactiveCommand()
            .WithSubscribe(() =>
            {
            })
            .AddTo(Disposable);

        #endregion

        #region メソッド

        // Every text change pushed from the view is checked. IsCamera1IpPerfection on the dialog
        // state is true only when ParseIPAddress accepts the current text.
        Camera1IpTextChanged
            .Subscribe((txt) =>
            {
                if (Misc.ParseIPAddress(txt, out var ip))
                {
                    dialogStateModel.IsCamera1IpPerfection = true;
                }
                else
                {
                    dialogStateModel.IsCamera1IpPerfection = false;
                }
            })
            .AddTo(Disposable);

        #endregion
    }

    #region プロパティ

    /// <summary>
    /// Checks the typed seconds against 0–10 before the apply command can run; the command then
    /// further limits the stored value to 500–10000 ms.
    /// </summary>
    [DoubleValidation(0, 10)]
    public ReactiveProperty<string> TimeToRecallCameraPreset { get; } = new();

    public ReactiveProperty<bool> IsSilenceSettingEnabled { get; }

    public ReactiveProperty<int> DefaultCameraPositionSelectedIndex { get; }

    /// <summary>
    /// Text range 0–100 seconds; the apply command stores at least 500 ms.
    /// </summary>
    [DoubleValidation(0, 100)]
    public ReactiveProperty<string> TimeToGoBackHome { get; }

    public ReactiveProperty<bool> IsCamera1Enabled { get; }

    [NotNullValidation]
    public ReactiveProperty<IPAddress> Camera1IpAddress { get; }

    /// <summary>
    /// The view executes this with the raw address text on each edit, before it is parsed into
    /// Camera1IpAddress.
    /// </summary>
    public ReactiveCommand<string> Camera1IpTextChanged { get; set; } = new();

    public ReactiveProperty<bool> IsCamera2Enabled { get; }

    [NotNullValidation]
    public ReactiveProperty<IPAddress> Camera2IpAddress { get; }

    public ReactiveProperty<GridLength> Device1IPSettingGridHight { get; }

    public ReactiveProperty<GridLength> Device2IPSettingGridHight { get; }

    public ReactiveProperty<GridLength> SilenceSettingGridHight { get; }

    /// <summary>
    /// The text range check runs before int.Parse, so an out-of-range or non-numeric port is never
    /// written to the model.
    /// </summary>
    [IntValidation(1, 65535)]
    public ReactiveProperty<string> Camera1PortNumber { get; }

    [IntValidation(1, 65535)]
    public ReactiveProperty<string> Camera2PortNumber { get; }

    /// <summary>
    /// Selected protocol index for the view, synchronized with Camera1Protocol.
    /// </summary>
    public ReactiveProperty<int> CameraProtocolSelectedIndex { get; }

    #endregion

    #region コマンド

    public ReactiveCommand TimeToRecallCameraPresetApplyCommand { get; }

    public ReactiveCommand TimeToGoBackHomeApplyCommand { get; }

    public ReactiveCommand Camera1PortNumberApplyCommand { get; }

    /// <summary>
    /// Executable only while Camera2PortNumber passes its 1–65535 range check.
    /// </summary>
    public ReactiveCommand Camera2PortNumberApplyCommand { get; }

    #endregion
}
