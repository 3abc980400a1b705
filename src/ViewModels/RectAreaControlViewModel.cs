/*
 * Exposes one beam area as reactive properties for a view to bind to. The values come from the
 * area's model, its device model and the shared EditorStateModel singleton. Most properties are
 * read-only projections. AreaPixel is a local copy that reaches the model only through
 * UpdateRectCommand, while ViewLevel writes straight back to the model. The two selection commands
 * change the editor's selected beam area for the given device. Every subscription is added to the
 * inherited Disposable collection, so disposing this view model detaches it from all three
 * sources.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.ViewModels;

public class RectAreaControlViewModel : ViewModelBase {
    public ZALNENIXBeamAreaModel Model;

    public ReactiveProperty<Rect> AreaPixel { get; }
    public ReactiveProperty<Domains.Length> ViewLevel { get; }
    public ReadOnlyReactiveProperty<int> ChannelNumber { get; }
    public ReadOnlyReactiveProperty<int> CameraGroupNumber { get; }

    public ReadOnlyReactiveProperty<SolidColorBrush> BaseColorBrush { get; }
    public ReadOnlyReactiveProperty<AreaType> AreaType { get; }
    public ReadOnlyReactiveProperty<bool> IsSelected { get; }
    public ReadOnlyReactiveProperty<Domains.Length> EditorViewLevel { get; }
    public ReadOnlyReactiveProperty<double> MicHeight { get; }
    public ReadOnlyReactiveProperty<double> RoomZoomScale { get; }
    public ReadOnlyReactiveProperty<bool> IsLocked { get; }
    public ReadOnlyReactiveProperty<bool> IsBackgroundImageEditing { get; }
    public ReadOnlyReactiveProperty<AreaVisibility> Visibility { get; }

    public ReactiveCommand UpdateRectCommand { get; }
    public ReactiveCommand<bool> UpdateSelectionCommand { get; }

    public ReactiveCommand<Views.RectAreaControl> UpdateNextSelectionCommand { get; }

    public RectAreaControlViewModel(ZALNENIXBeamAreaModel beamAreaModel, ZALNENIXDeviceDataModel deviceModel) {
        UpdateRectCommand = new ReactiveCommand();
        UpdateSelectionCommand = new ReactiveCommand<bool>();
        UpdateNextSelectionCommand = new ReactiveCommand<Views.RectAreaControl>();
        {
            Model = beamAreaModel;
            var stateModel = EditorStateModel.Instance;
            // The rectangle follows the model's BeamAreaPixel, but setting it does not write back.
            // Edits stay local until UpdateRectCommand runs.
            AreaPixel = beamAreaModel.BeamAreaPixel.ToReactiveProperty().AddTo(Disposable);
            // Two-way binding: assigning ViewLevel sets beamAreaModel.ViewLevel.Value, and changes
            // in the model flow back here.
            ViewLevel = beamAreaModel.ViewLevel.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(Disposable);
            ChannelNumber = beamAreaModel.ChannelNumber.ToReadOnlyReactiveProperty().AddTo(Disposable);
            CameraGroupNumber = beamAreaModel.CameraAreaGroupNumber.ToReadOnlyReactiveProperty().AddTo(Disposable);
            // Each BaseColor change creates a new SolidColorBrush. The brush stays transparent
            // until the first color arrives.
            BaseColorBrush = beamAreaModel.BaseColor.Select(x => new SolidColorBrush(x)).ToReadOnlyReactiveProperty(Brushes.Transparent).AddTo(Disposable);
            AreaType = beamAreaModel.AreaType.ToReadOnlyReactiveProperty().AddTo(Disposable);
            // Uses reference equality with this area's model, so the value is true only while this
            // exact model is the editor's current selection.
            IsSelected = stateModel.CurrentSelectedBeamArea.Select(x => x == beamAreaModel).ToReadOnlyReactiveProperty().AddTo(Disposable);
            // Keeps the smaller of the editor level and the device's upper bound, so a level above
            // the bound yields the bound. CombineLatest emits nothing until both sources have
            // produced a value.
            EditorViewLevel = stateModel.CurrentViewLevel.CombineLatest(deviceModel.BeamLevelUpperBound, (level, ub) => ub < level ? ub : level).ToReadOnlyReactiveProperty().AddTo(Disposable);
            // DeviceSetupData.Value is read once here, so this follows the InstallationHeight of
            // the setup data present at construction, converted with Mm.
            MicHeight = deviceModel.DeviceSetupData.Value.InstallationHeight.Select(x => x.Mm).ToReadOnlyReactiveProperty().AddTo(Disposable);
            RoomZoomScale = stateModel.CurrentZoomScaleFactor.ToReadOnlyReactiveProperty().AddTo(Disposable);
            IsLocked = beamAreaModel.IsLocked.ToReadOnlyReactiveProperty().AddTo(Disposable);
            IsBackgroundImageEditing = stateModel.IsBackgroundEditMode.ToReadOnlyReactiveProperty().AddTo(Disposable);
            // Camera areas are visible only on the Camera tab and hidden on Beam and Audio. All
            // other area types are visible on Beam and Audio and translucent on Camera. An
            // unlisted area type or tab throws inside the projection. The value is Visible until
            // both sources emit.
            Visibility = beamAreaModel.AreaType
                .CombineLatest(stateModel.DeviceTabState, (areaType, tabState) => (areaType, tabState))
                .Select(x => {
                    return x.areaType switch {
                        Enums.AreaType.SeparateChannel => x.tabState switch {
                            DeviceTabState.Beam => AreaVisibility.Visible,
                            DeviceTabState.Audio => AreaVisibility.Visible,
                            DeviceTabState.Camera => AreaVisibility.Translucent,
                            _ => throw new ArgumentOutOfRangeException()
                        },
                        Enums.AreaType.DynamicArea => x.tabState switch {
                            DeviceTabState.Beam => AreaVisibility.Visible,
                            DeviceTabState.Audio => AreaVisibility.Visible,
                            DeviceTabState.Camera => AreaVisibility.Translucent,
                            _ => throw new ArgumentOutOfRangeException()
                        },
                        Enums.AreaType.ExclusionArea => x.tabState switch {
                            DeviceTabState.Beam => AreaVisibility.Visible,
                            DeviceTabState.Audio => AreaVisibility.Visible,
                            DeviceTabState.Camera => AreaVisibility.Translucent,
                            _ => throw new ArgumentOutOfRangeException()
                        },
                        Enums.AreaType.CameraArea => x.tabState switch {
                            DeviceTabState.Beam => AreaVisibility.Hidden,
                            DeviceTabState.Audio => AreaVisibility.Hidden,
                            DeviceTabState.Camera => AreaVisibility.Visible,
                            _ => throw new ArgumentOutOfRangeException()
                        },
                        _ => throw new ArgumentOutOfRangeException()
                    };
                })
                .ToReadOnlyReactiveProperty(AreaVisibility.Visible).AddTo(Disposable);

            // Commits the view-side AreaPixel value to the model.
            UpdateRectCommand.Subscribe(() => beamAreaModel.UpdateBeamAreaPixel(AreaPixel.Value)).AddTo(Disposable);
            // Passing true selects this area for deviceModel, and passing false sets the selection
            // to null.
            UpdateSelectionCommand.Subscribe(x => stateModel.UpdateDeviceSelection(deviceModel, x ? beamAreaModel : null)).AddTo(Disposable);
            // Selects the area of another control. A null control, or one whose Vm is null, passes
            // null and sets the selection to null.
            UpdateNextSelectionCommand.Subscribe(x => stateModel.UpdateDeviceSelection(deviceModel, x?.Vm?.Model)).AddTo(Disposable);
        }
    }
}
