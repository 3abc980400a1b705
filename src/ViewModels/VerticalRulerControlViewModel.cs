/*
 * Mirrors the horizontal ruler's view model for the vertical axis, exposing grid interval,
 * vertical room offset, unit, zoom factor and room rectangle as read-only reactive properties. It
 * adds one flag derived from the selected device. Each property is subscribed once in the
 * constructor and registered in Disposable, so disposing that collection ends every update.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using System.Reactive.Linq;
using System.Windows;

using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;

namespace DigitalMicrophoneManager.ViewModels;

public class VerticalRulerControlViewModel : ViewModelBase
{
    public VerticalRulerControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        // As in the horizontal ruler, room-derived sources come from the room held by
        // RoomDataModel at construction. A later replacement of that room is not followed.
        this.GridInterval = projectModel.RoomDataModel.Value
                                                      .GridInterval
                                                      .ToReadOnlyReactiveProperty()
                                                      .AddTo(this.Disposable);

        this.Offset = projectModel.RoomDataModel.Value
                                                .RoomOffset
                                                .Select(p => p.Y)
                                                .ToReadOnlyReactiveProperty()
                                                .AddTo(this.Disposable);

        this.ZoomScale = stateModel.CurrentZoomScaleFactor.ToReadOnlyReactiveProperty()
                                                          .AddTo(this.Disposable);

        this.UnitOfLength = projectModel.RoomDataModel.Value
                                                      .UnitOfLength
                                                      .ToReadOnlyReactiveProperty()
                                                      .AddTo(this.Disposable);

        this.RoomRectInScrollViewerPixel = stateModel.RoomRectInScrollViewerPixel.ToReadOnlyReactiveProperty()
                                                                                 .AddTo(this.Disposable);

        // Reduces the selected device to a presence flag: any non-null selection gives true and a
        // null selection gives false. The flag updates each time the selection changes.
        this.IsNeedVerticalOffset = stateModel.CurrentSelectedDevice.Select(x => x is not null)
                                                                    .ToReadOnlyReactiveProperty()
                                                                    .AddTo(this.Disposable);
    }

    public ReadOnlyReactiveProperty<Length> GridInterval { get; }
    public ReadOnlyReactiveProperty<Length> Offset { get; }
    public ReadOnlyReactiveProperty<double> ZoomScale { get; }
    public ReadOnlyReactiveProperty<UnitOfLength> UnitOfLength { get; }
    public ReadOnlyReactiveProperty<Rect> RoomRectInScrollViewerPixel { get; }
    public ReadOnlyReactiveProperty<bool> IsNeedVerticalOffset { get; }
}
