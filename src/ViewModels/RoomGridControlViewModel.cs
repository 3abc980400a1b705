/*
 * Derives the pixel geometry for drawing the room grid. The room rectangle, the scroll offsets and
 * the grid spacing are each recomputed from room dimensions multiplied by the current zoom factor.
 * Grid visibility passes straight through from editor state. All subscriptions are built in the
 * constructor against the room present at that time and are added to Disposable.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using System.Reactive.Linq;
using System.Windows;

using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Models;

namespace DigitalMicrophoneManager.ViewModels;

public class RoomGridControlViewModel : ViewModelBase
{
    public RoomGridControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        var roomModel = projectModel.RoomDataModel.Value;

        // CombineLatest emits only after width, depth and zoom have each produced a value, and
        // again on any later change. The origin stays fixed at (3000, 3000) and only the size
        // scales: for example, width 400 px and depth 300 px at zoom 1.5 give a 600 by 450
        // rectangle.
        this.RoomRectPixel = Observable.CombineLatest(roomModel.RoomWidth, roomModel.RoomDepth, stateModel.CurrentZoomScaleFactor, (w, d, s) => new Rect(3000, 3000, w.Pixel * s, d.Pixel * s))
                                        .ToReadOnlyReactiveProperty()
                                        .AddTo(this.Disposable);

        // This yields the scaled room width, the same value as RoomRectPixel's width. The Y offset
        // below likewise matches that rectangle's height.
        this.ScrollOffsetXPixel = Observable.CombineLatest(roomModel.RoomWidth, stateModel.CurrentZoomScaleFactor, (x, scale) => x.Pixel * scale)
                                            .ToReadOnlyReactiveProperty()
                                            .AddTo(this.Disposable);

        this.ScrollOffsetYPixel = Observable.CombineLatest(roomModel.RoomDepth, stateModel.CurrentZoomScaleFactor, (y, scale) => y.Pixel * scale)
                                            .ToReadOnlyReactiveProperty()
                                            .AddTo(this.Disposable);

        this.IsGridVisible = stateModel.IsGridShowing.ToReadOnlyReactiveProperty()
                                                     .AddTo(this.Disposable);

        // Grid spacing scales with zoom: for example, a 50 px interval at zoom 2 is drawn 100 px
        // apart.
        this.GridIntervalPixel = Observable.CombineLatest(roomModel.GridInterval, stateModel.CurrentZoomScaleFactor, (x, factor) => x.Pixel * factor)
                                        .ToReadOnlyReactiveProperty()
                                        .AddTo(this.Disposable);
    }

    /// <summary> Roomの矩形 </summary>
    public ReadOnlyReactiveProperty<Rect> RoomRectPixel { get; }

    /// <summary> ScaleのOffset </summary>
    public ReadOnlyReactiveProperty<double> ScrollOffsetXPixel { get; }

    /// <summary> ScaleのOffset </summary>
    public ReadOnlyReactiveProperty<double> ScrollOffsetYPixel { get; }

    /// <summary> 格子の表示 </summary>
    public ReadOnlyReactiveProperty<bool> IsGridVisible { get; }

    /// <summary> 格子の単位 </summary>
    public ReadOnlyReactiveProperty<double> GridIntervalPixel { get; }
}
