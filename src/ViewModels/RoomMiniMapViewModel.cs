/*
 * Builds the room mini map's data: one MiniMapDeviceViewModel for each device in the project's
 * list, all sharing the same editor state, plus the room's size in pixels, which serves as the
 * reference for placing devices.
 */
using System.Reactive.Linq;
using System.Windows;
using DigitalMicrophoneManager.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

internal class RoomMiniMapViewModel : ViewModelBase
{
    public ReadOnlyReactiveCollection<MiniMapDeviceViewModel> Devices { get; }
    public ReadOnlyReactiveProperty<Size> RoomSizePixel { get; }


    public RoomMiniMapViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        //部屋にあるデバイスからデバイスのViewModelを作成
        Devices = projectModel.ZALNENIXDataList
            .ToReadOnlyReactiveCollection(m => new MiniMapDeviceViewModel(m, stateModel))
            .AddTo(Disposable);

        //部屋のサイズを取得してデバイスの座標を算出する基準とする。
        var roomModel = projectModel.RoomDataModel.Value;
        // Emits only once width and depth both have values, then again on each change of either; a
        // room of 800 by 600 pixels gives Size(800, 600).
        RoomSizePixel = roomModel.RoomWidth
            .CombineLatest(roomModel.RoomDepth, (w, h) => new Size(w.Pixel, h.Pixel))
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
    }
}
