/*
 * Turns one beam area's rectangle into pixel coordinates and exposes it, together with the area's
 * base colour, as read-only reactive values for the mini map; both subscriptions end when
 * Disposable is disposed.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using DigitalMicrophoneManager.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

internal class MiniMapRectAreaViewModel : ViewModelBase
{
    public ReadOnlyReactiveProperty<Rect> RectPixel;
    public ReadOnlyReactiveProperty<Color> BaseColor;

    public MiniMapRectAreaViewModel(ZALNENIXBeamAreaModel beamAreaModel, ZALNENIXDeviceDataModel parentDeviceModel)
    {
        RectPixel = beamAreaModel.BeamArea.Select(r => r.PixelRect)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
        BaseColor = beamAreaModel.BaseColor
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
    }
}
