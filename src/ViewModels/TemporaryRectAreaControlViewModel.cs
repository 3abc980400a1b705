/*
 * Turns the pixel rectangle of a temporary area into tooltip text in the project's unit of length.
 * The text is rebuilt whenever the rectangle, the zoom factor or the unit changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class TemporaryRectAreaControlViewModel : ViewModelBase
{
    public TemporaryRectAreaControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        CurrentRectPixel = new ReactiveProperty<Rect>();
        // `RoomDataModel.Value` is read once here, so the tooltip follows unit changes on that
        // room model but not a later swap of the room model itself.
        ToolTipString = CurrentRectPixel.CombineLatest(stateModel.CurrentZoomScaleFactor,
                projectModel.RoomDataModel.Value.UnitOfLength, (rect, scale, unit) =>
                {
                    var r = LengthRect.FromPixelRect(rect);
                    var str = unit switch
                    {
                        Enums.UnitOfLength.Millimeter => $"X: {(int)r.X.Mm} Y: {(int)r.Y.Mm} W: {(int)r.Width.Mm} H: {(int)r.Height.Mm}",
                        Enums.UnitOfLength.Feet => $"X: {r.X.Feet} Y: {r.Y.Feet} W: {r.Width.Feet} H: {r.Height.Feet}",
                        _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
                    };
                    return str;
                }).ToReadOnlyReactiveProperty("")
            .AddTo(Disposable);
    }

    public ReactiveProperty<Rect> CurrentRectPixel { get; }
    public ReadOnlyReactiveProperty<string> ToolTipString { get; }
}
