/*
 * Binds one speaker model to its on-canvas control by turning the speaker's values and the shared
 * `EditorStateModel.Instance` state into read-only reactive properties for the view. User actions
 * arrive as commands, which call back into the shared editor state or into the speaker itself.
 * Every subscription is added to `Disposable`, so disposing the view model releases them together.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Undo;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using LengthRect = DigitalMicrophoneManager.Domains.LengthRect;

namespace DigitalMicrophoneManager.ViewModels;

public class SpeakerControlViewModel : ViewModelBase
{
    public SpeakerControlViewModel(SpeakerModel speaker)
    {
        var state = EditorStateModel.Instance;
        IsSpeakerEditing = state.IsSpeakerEditMode.ToReadOnlyReactiveProperty().AddTo(Disposable);
        // `Skip(1)` drops the value the property replays on subscribe, so the hover trick below
        // runs only when edit mode actually switches on, not when the view model is built.
        IsSpeakerEditing.Skip(1)
            .Subscribe(editing =>
            {
                if (!editing) return; // just leave editor state
                // Only the currently selected speaker does this, so entering edit mode moves the
                // selection from that speaker to its room.
                if (speaker == state.CurrentSelectedSpeaker.Value)
                {
                    // pretend that the mouse was hovered and left the speaker, to force the editor state to select the speaker parent room 
                    state.RegisterHoveredSpeaker(speaker);
                    state.UnregisterHoveredSpeaker(speaker);
                }
            });
        // The view gets the model's `LengthPoint` as a pixel `Point`, and view edits go back
        // through `LengthPoint.FromPixel`; a drag to (120, 80) stores `LengthPoint.FromPixel(120,
        // 80)`.
        Center = speaker.Center.ToReactivePropertyAsSynchronized(p => p.Value,
            p => new Point(p.X.Pixel, p.Y.Pixel),
            p => LengthPoint.FromPixel(p.X, p.Y)).AddTo(Disposable);
        // Shows "unknown" if a key's `ToString` returns null, and "" until the key first emits.
        Key = speaker.Key.Select(x => x.ToString() ?? "unknown").ToReadOnlyReactiveProperty("").AddTo(Disposable);
        IsLocked = speaker.IsLocked.ToReadOnlyReactiveProperty().AddTo(Disposable);
        RoomZoomScale = state.CurrentZoomScaleFactor.ToReadOnlyReactiveProperty().AddTo(Disposable);
        SpeakerVisibility = state.IsSpeakerShowing.Select(x => x ? Visibility.Visible : Visibility.Hidden)
            .ToReadOnlyReactiveProperty(Visibility.Visible).AddTo(Disposable);
        // Recomputed whenever either the global selection or the global hover changes; the arms
        // are tried in order. For example, with another speaker selected and this one hovered, the
        // first five arms fail and the result is `Floating_Selected`.
        ShowState = state.CurrentSelectedSpeaker.CombineLatest(state.CurrentMouseHoveredSpeaker,
                (selected, hovered) =>
                {
                    return (selected, hovered) switch
                    {
                        (null, null) => DeviceShowState.Neutral_Neutral,
                        (null, var h) when h == speaker => DeviceShowState.Floating_Neutral,
                        (null, _) => DeviceShowState.Neutral_Floating,
                        (var s, null) when s == speaker => DeviceShowState.Selected_Neutral,
                        (var s, _) when s == speaker => DeviceShowState.Selected_Floating,
                        (var s, var h) when s != speaker && h == speaker => DeviceShowState.Floating_Selected,
                        (var s, _) when s != speaker => DeviceShowState.Neutral_Selected,
                        _ => DeviceShowState.Undefined
                    };
                })
            .ToReadOnlyReactiveProperty(DeviceShowState.Neutral_Neutral).AddTo(Disposable);
        // The three commands only forward this speaker to the shared editor state, which owns
        // selection and hover.
        SelectSelfCommand.Subscribe(() => state.UpdateSpeakerSelection(speaker)).AddTo(Disposable);
        MouseHoverEnterCommand.Subscribe(() => state.RegisterHoveredSpeaker(speaker)).AddTo(Disposable);
        MouseHoverLeaveCommand.Subscribe(() => state.UnregisterHoveredSpeaker(speaker)).AddTo(Disposable);
        // note room have this internally, but speaker need the special treatment for refresh preview in imgae canvas
        SpeakerCenterConfirmedCommand.Subscribe(async () =>
        {
            // The snapshot is taken before the setting is sent; the null-conditional skips it when
            // `UndoManager.Instance` is null.
            UndoManager.Instance?.TakeSnapshot();
            // Awaited inside the async handler, so the snapshot always comes before the send
            // starts.
            await speaker.SendSpeakerSetting(SpeakerCenterConfirmedCommand.GetHashCode(), true);
        }).AddTo(Disposable);
    }

    public ReactiveProperty<string> Name { get; set; }
    public ReactiveProperty<Point> Center { get; set; }
    public ReadOnlyReactiveProperty<string> Key { get; set; }
    public ReadOnlyReactiveProperty<bool> IsLocked { get; }

    public ReadOnlyReactiveProperty<bool> IsSpeakerEditing { get; }
    public ReadOnlyReactiveProperty<double> RoomZoomScale { get; }
    public ReadOnlyReactiveProperty<DeviceShowState> ShowState { get; }
    public ReadOnlyReactiveProperty<Visibility> SpeakerVisibility { get; }
    public ReactiveCommand SelectSelfCommand { get; } = new();
    public ReactiveCommand MouseHoverEnterCommand { get; } = new();
    public ReactiveCommand MouseHoverLeaveCommand { get; } = new();
    public ReactiveCommand SpeakerCenterConfirmedCommand { get; } = new();
}
