/*
 * Exposes the room's background image settings and the editor's view state as read-only reactive
 * properties, and derives on-screen values by combining the image data with the current zoom
 * factor. Two commands send edits back: one replaces the image rectangle from a pixel Rect, and
 * the other records an undo snapshot. Every subscription is added to Disposable, so disposing the
 * view model ends them.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Undo;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class BackgroundImageControlViewModel : ViewModelBase
{
    public BackgroundImageControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        // The image model is read once here, so every property and command below stays bound to
        // this instance rather than to any later value of RoomDataModel or RoomImageData.
        var bgModel = projectModel.RoomDataModel.Value.RoomImageData.Value;
        ImageVisibility = stateModel
            .IsPlanImageShowing
            .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // Divides the percentage by 100 to get the fraction WPF opacity expects; for example, 75
        // becomes 0.75.
        ImageOpacity = bgModel
            .ImageOpacityPercentage
            .Select(x => x / 100.0)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        ImageRotation = bgModel
            .ImageRotation
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        IsEditMode = stateModel
            .IsBackgroundEditMode
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        RoomZoomScaleFactor = stateModel
            .CurrentZoomScaleFactor
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        BackgroundImageRect = bgModel
            .ImageRect
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // Converts each side of the length-based rect to pixels and multiplies it by the zoom,
        // recomputing whenever either the rect or the zoom changes; for example, an X of 100 px at
        // zoom 1.5 gives 150.
        BackgroundImageRectScaledPixel = bgModel
            .ImageRect
            .CombineLatest(stateModel.CurrentZoomScaleFactor,
                (rect, scale) =>
                    new Rect(rect.X.Pixel * scale, rect.Y.Pixel * scale, rect.Width.Pixel * scale,
                        rect.Height.Pixel * scale))
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        BackgroundImageResource = bgModel
            .BitmapResource
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        ImageScaleFactor = bgModel
            .ImageScaleFactor
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // Gives the scale the image is actually drawn at; for example, an image scale of 2 at zoom
        // 0.5 gives 1.
        ImageVisualScaleFactor = bgModel
            .ImageScaleFactor
            .CombineLatest(stateModel.CurrentZoomScaleFactor, (imageScale, zoomScale) => imageScale * zoomScale)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // The pixel rect coming from the view is turned back into a LengthRect before it is
        // stored, so the model keeps its own units.
        SetNewRectPixelCommand.Subscribe(r => bgModel.SetNewRect(LengthRect.FromPixelRect(r))).AddTo(Disposable);

        // Does nothing when no UndoManager instance exists.
        TakeUndoSnapshotCommand.Subscribe(() => UndoManager.Instance?.TakeSnapshot()).AddTo(Disposable);
    }

    public ReadOnlyReactiveProperty<Visibility> ImageVisibility { get; }

    public ReadOnlyReactiveProperty<double> ImageOpacity { get; }

    public ReadOnlyReactiveProperty<double> ImageRotation { get; }

    public ReadOnlyReactiveProperty<bool> IsEditMode { get; }

    public ReadOnlyReactiveProperty<double> RoomZoomScaleFactor { get; }

    public ReadOnlyReactiveProperty<LengthRect> BackgroundImageRect { get; }
    /// <summary>
    /// This is the zoomed pixel rect used for on-screen layout, whereas BackgroundImageRect stays
    /// in the model's length units without zoom.
    /// </summary>
    public ReadOnlyReactiveProperty<Rect> BackgroundImageRectScaledPixel { get; }

    public ReadOnlyReactiveProperty<BitmapImage> BackgroundImageResource { get; }

    public ReadOnlyReactiveProperty<double> ImageScaleFactor { get; }

    public ReadOnlyReactiveProperty<double> ImageVisualScaleFactor { get; }

    /// <summary>
    /// 長さ付きのRect型を新しいピクセル単位のRect型に置き換えます
    /// </summary>
    public ReactiveCommand<Rect> SetNewRectPixelCommand { get; } = new();

    public ReactiveCommand TakeUndoSnapshotCommand { get; } = new();
}
