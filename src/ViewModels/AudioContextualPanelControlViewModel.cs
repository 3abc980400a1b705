/*
 * A panel view model that tracks the selected device and exposes its audio-processing flags, color
 * choice and DSP-mode visibilities for binding. Its command buttons set a shared audio edit mode,
 * and a subscription to that mode navigates a Prism region to the matching detail view. Per-device
 * bindings are rebuilt each time the selected device changes, and the previous set is disposed
 * first. The edit mode is reset to Neutral when the DSP mode emits, and also when the channel
 * index moves above 6 while EQ is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Media;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AudioContextualPanelControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        private const string regionName = "AudioChannelDetailRegion";
        /// <summary>
        /// Wraps one brush so each entry of the color list can be bound as an object with a Value
        /// property.
        /// </summary>
        public class BrushContainer
        {
            public SolidColorBrush Value { get; set; } = new();
        }
        
        public ReadOnlyReactiveProperty<string>? DeviceName { get; private set; }
        public ReactiveProperty<ZALNENIXDeviceDataModel?> CurrentDevice { get; private set; }

        public ReactiveProperty<bool> IsAGCEnabled { get; private set; } = new();
        public ReactiveProperty<bool> IsAECEnabled { get; private set; } = new();
        public ReactiveProperty<bool> IsNCEnabled { get; private set; } = new();
        public ReactiveProperty<bool> IsVoiceLiftEnabled { get; private set; } = new();
        public ReactiveProperty<int> CurrentDeviceColorTypeSelectedIndex { get; set; } = new();

        /// <summary>
        /// Built once in the constructor from the device selected at that time, ordered by the
        /// dictionary key.
        /// </summary>
        public IReadOnlyList<BrushContainer> DeviceColorBrushes { get; set; } = new List<BrushContainer>();

        /// <summary>
        /// These defaults only hold until the device subscription replaces both properties with
        /// ones derived from the DSP mode.
        /// </summary>
        public ReactiveProperty<Visibility> VoiceLiftModeVisibility { get; private set; } = new(Visibility.Collapsed);
        public ReactiveProperty<Visibility> AECModeVisibility { get; private set; } = new(Visibility.Visible);

        public ReactiveCommand AGCButtonCommand { get; } = new();
        public ReactiveCommand GainShareButtonCommand { get; } = new();
        public ReactiveCommand AECButtonCommand { get; } = new();
        public ReactiveCommand NCButtonCommand { get; } = new();
        public ReactiveCommand VoiceLiftButtonCommand { get; } = new();

        public AudioContextualPanelControlViewModel(EditorStateModel editorState, AudioEditorStateModel audioEditorState, IRegionManager regionManager)
        {
            // Dereferences the current selection with the null-forgiving operator, so construction
            // throws if no device is selected.
            var device = editorState.CurrentSelectedDevice.Value!.DeviceSetupData.Value;
            CurrentDevice = editorState.CurrentSelectedDevice.ToReactiveProperty().AddTo(Disposable);
            // Holds the subscriptions for the current device only, so they can be dropped when the
            // selection changes.
            var localDisposable = new CompositeDisposable();
            // Subscribing to a ReactiveProperty delivers its current value at once, so this block
            // also runs for the initial device during construction.
            CurrentDevice.Subscribe(a =>
            {
                localDisposable.Dispose();
                localDisposable = new CompositeDisposable();
                // With no device selected, the old bindings are disposed and the properties keep
                // their last instances.
                if (CurrentDevice.Value == null)
                    return;
                var device = CurrentDevice.Value.DeviceSetupData.Value;
                var settings = CurrentDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value;
                var system = CurrentDevice.Value.CurrentPresetData.Value.PresetSystemModel.Value;
                DeviceName = CurrentDevice.Value.SystemSettings.Value.DeviceName.ToReadOnlyReactiveProperty("").AddTo(localDisposable);
                IsAGCEnabled = settings.IsAGCEnabled.ToReactiveProperty().AddTo(localDisposable);
                IsNCEnabled = settings.IsNCEnabled.ToReactiveProperty().AddTo(localDisposable);
                IsAECEnabled = settings.IsAECEnabled.ToReactiveProperty().AddTo(localDisposable);
                CurrentDevice.Value.SystemSettings.Value.DSPModeSetting.Subscribe(mode =>
                {
                    audioEditorState.EditMode.Value = AudioEditMode.Neutral;
                }).AddTo(localDisposable);
                // The VoiceLift panel is shown only for DSPMode.VoiceLift, and the AEC panel shows
                // in exactly the other cases.
                VoiceLiftModeVisibility = CurrentDevice.Value.SystemSettings.Value.DSPModeSetting.Select(x => x == DSPMode.VoiceLift ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty(Visibility.Visible).AddTo(localDisposable);
                AECModeVisibility = VoiceLiftModeVisibility.Select(x => x == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible).ToReactiveProperty(Visibility.Visible).AddTo(localDisposable);
                // Two-way sync between the enum and a selector index. For example, a color enum
                // whose underlying value is 2 appears as index 2, and picking index 2 writes that
                // enum value back.
                CurrentDeviceColorTypeSelectedIndex = device.DeviceColorType.ToReactivePropertyAsSynchronized(p => p.Value, x => (int)x,
                    x=>(DeviceColorType)x).AddTo(localDisposable);
                editorState.CurrentSelectedDeviceForMiniMap.Value = CurrentDevice.Value;
                // Passing null raises PropertyChanged for every property, because the properties
                // above were replaced with new instances rather than updated.
                RaisePropertyChanged(null);
            }).AddTo(Disposable);
            // The lambda reads the variable when it runs, so disposing the view model disposes
            // whichever per-device set is current at that point.
            System.Reactive.Disposables.Disposable.Create(() => localDisposable.Dispose()).AddTo(Disposable);
            editorState.CurrentSelectedDeviceForMiniMap.Value = editorState.CurrentSelectedDevice.Value;
            DeviceColorBrushes = device.DeviceColorBrushes.OrderBy(pair=>pair.Key).Select(pair => new BrushContainer { Value = pair.Value }).ToList();

            // Clears any region already registered under this name before the mode subscription
            // below navigates into it.
            if (regionManager.Regions.ContainsRegionWithName(regionName))
                regionManager.Regions.Remove(regionName);

            AGCButtonCommand.Subscribe(() =>
            {
                audioEditorState.EditMode.Value = AudioEditMode.AGC;
            }).AddTo(Disposable);
            GainShareButtonCommand.Subscribe(() =>
            {
                audioEditorState.EditMode.Value = AudioEditMode.GainShare;
            }).AddTo(Disposable);
            AECButtonCommand.Subscribe(() =>
            {
                audioEditorState.EditMode.Value = AudioEditMode.AEC;
            }).AddTo(Disposable);
            NCButtonCommand.Subscribe(() =>
            {
                audioEditorState.EditMode.Value = AudioEditMode.NC;
            }).AddTo(Disposable);
            VoiceLiftButtonCommand.Subscribe(() =>
            {
                audioEditorState.EditMode.Value = AudioEditMode.VoiceLift;
            }).AddTo(Disposable);
            
            // This runs immediately with the current mode, so a view is shown right away. Any mode
            // without a case throws.
            audioEditorState.EditMode.Subscribe(s =>
            {
                switch (s)
                {
                    case AudioEditMode.Neutral:
                        regionManager.RequestNavigate(regionName, "AudioBlankRegionControl");
                        break;
                    case AudioEditMode.EQ:
                        regionManager.RequestNavigate(regionName, "AudioEQRegionControl");
                        break;
                    case AudioEditMode.AGC:
                        regionManager.RequestNavigate(regionName, "AudioAGCRegionControl");
                        break;
                    case AudioEditMode.GainShare:
                        regionManager.RequestNavigate(regionName, "AudioGainShareRegionControl");
                        break;
                    case AudioEditMode.AEC:
                        regionManager.RequestNavigate(regionName, "AudioAECRegionControl");
                        break;
                    case AudioEditMode.NC:
                        regionManager.RequestNavigate(regionName, "AudioNCRegionControl");
                        break;
                    case AudioEditMode.VoiceLift:
                        regionManager.RequestNavigate(regionName, "AudioVoiceLiftRegionControl");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(s), s, null);
                }
            }).AddTo(Disposable);
            audioEditorState.SelectingChIndex.Subscribe(x =>
            {
                // EQ is left only for channel indices above 6. Index 7 with EQ active switches to
                // the blank view, while indices up to 6 keep EQ.
                if (x > 6 && audioEditorState.EditMode.Value == AudioEditMode.EQ)
                {
                    audioEditorState.EditMode.Value = AudioEditMode.Neutral;
                }
            }).AddTo(Disposable);
        }

        /// <summary>
        /// Never assigned, so it stays false, and Prism removes the view from its region when it is
        /// deactivated.
        /// </summary>
        public bool KeepAlive { get; }
    }
}
