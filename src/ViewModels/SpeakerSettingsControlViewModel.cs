/*
 * Edits the position and installation height of the speaker selected in the editor. Each change of
 * selection tears down the previous speaker's text properties and apply command, then builds new
 * ones bound to that speaker and to the room's unit of length. Applying adjusts and parses the
 * text and writes it back to the speaker. Only when a value really changed does it take an undo
 * snapshot and send the setting. The other commands close the panel or add and remove speakers
 * through the room's marker collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Regions;
using System.Reactive.Disposables;
using Prism.Mvvm;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Undo;
using System.Linq;
using DigitalMicrophoneManager.Domains;

namespace DigitalMicrophoneManager.ViewModels
{
    public class SpeakerSettingsControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        public ReadOnlyReactiveProperty<string> PositionLabelString { get; set; }

        /// <summary>
        /// The same four bounds are passed to AdjustLengthValue when applying, so the two must be
        /// changed together.
        /// </summary>
        [LengthValidation(-5000d, 100000d, -16.4, 328.1)]
        public ReactiveProperty<string> PositionXString { get; set; }

        [LengthValidation(-5000d, 100000d, -16.4, 328.1)]
        public ReactiveProperty<string> PositionYString { get; set; }

        [LengthValidation(1000d, 7600d, 3.3, 24.9)]
        public ReactiveProperty<string> PositionZString { get; set; }

        [IntValidation(0, 359)]
        public ReactiveProperty<string> RotationString { get; set; }

        public ReactiveCommand ApplyParamsCommand { get; private set; } = new ReactiveCommand();

        public ReadOnlyReactiveProperty<SpeakerModel> CurrentSelectedSpeaker { get; }

        public ReadOnlyReactiveProperty<bool> IsEditMode { get; }

        public ReactiveProperty<bool> IsLocked { get; set; }

        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public ReactiveCommand AddCommand { get; } = new ReactiveCommand();

        public ReactiveCommand DeleteCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// It is never assigned, so it stays false, and Prism removes the view from its region when
        /// it is deactivated instead of keeping it alive.
        /// </summary>
        public bool KeepAlive { get; }

        public SpeakerSettingsControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
        {
            CurrentSelectedSpeaker = stateModel.CurrentSelectedSpeaker.ToReadOnlyReactiveProperty().AddTo(Disposable);

            // Any unit other than millimeter or feet throws inside the projection, so each new
            // unit needs its own label case here.
            PositionLabelString = projectModel.RoomDataModel.Value.UnitOfLength
                .Select(x => x switch
                {
                    UnitOfLength.Millimeter => "Position (mm)",
                    UnitOfLength.Feet => "Position (feet)",
                    _ => throw new ArgumentOutOfRangeException(nameof(x), x, null),
                }).ToReadOnlyReactiveProperty().AddTo(Disposable);

            // Holds the subscriptions for the current speaker. It is replaced rather than reused
            // because a disposed CompositeDisposable disposes anything added to it at once.
            var localDisposable = new CompositeDisposable();

            CurrentSelectedSpeaker.Subscribe(speaker =>
            {
                // Ends the previous speaker's properties and command subscription before the new
                // speaker is bound.
                localDisposable.Dispose();
                localDisposable = new CompositeDisposable();

                if (speaker is null) { return; }

                // The text is rebuilt whenever the point or the room's unit changes.
                // SetValidateAttribute checks the property named in the lambda against its
                // attribute.
                PositionXString = speaker.Center.CombineLatest(projectModel.RoomDataModel.Value.UnitOfLength, (p, unit) => p.X.ToString(unit))
                    .ToReactiveProperty().SetValidateAttribute(() => PositionXString).AddTo(localDisposable);
                PositionYString = speaker.Center.CombineLatest(projectModel.RoomDataModel.Value.UnitOfLength, (p, unit) => p.Y.ToString(unit))
                    .ToReactiveProperty().SetValidateAttribute(() => PositionYString).AddTo(localDisposable);
                PositionZString = speaker.InstallationHeight
                    .CombineLatest(projectModel.RoomDataModel.Value.UnitOfLength, (l, u) => l.ToString(u))
                    .ToReactiveProperty().SetValidateAttribute(() => PositionZString).AddTo(localDisposable);
                // Synchronized both ways, so toggling the lock writes straight into the speaker.
                IsLocked = speaker.IsLocked.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(localDisposable);

                // The command is enabled only while X, Y and Z all pass validation; rotation is
                // not part of this check.
                ApplyParamsCommand = new[]
                {
                    PositionXString.ObserveHasErrors,
                    PositionYString.ObserveHasErrors,
                    PositionZString.ObserveHasErrors,
                }.CombineLatestValuesAreAllFalse().ToReactiveCommand().AddTo(localDisposable);
                ApplyParamsCommand.Subscribe(async _ =>
                {
                    // The unit is read once, so all three values are parsed in the same unit.
                    var unit = projectModel.RoomDataModel.Value.UnitOfLength.Value;

                    // Each value passes through AdjustLengthValue with the same bounds as its
                    // validation attribute before it is parsed.
                    AdjustLengthValue(PositionXString, speaker.Center, -5000d, 100000d, -16.4, 328.1);
                    AdjustLengthValue(PositionYString, speaker.Center, -5000d, 100000d, -16.4, 328.1);
                    AdjustLengthValue(PositionZString, speaker.InstallationHeight, 1000d, 7600d, 3.3, 24.9);

                    var pos = LengthPoint.FromString(PositionXString.Value, PositionYString.Value, unit);
                    var height = Length.FromString(PositionZString.Value, unit);
                    // Compared before the values are assigned. The values are written back either
                    // way, but the snapshot and the send happen only on a real change, so applying
                    // the same numbers twice records one undo step.
                    var hasChange = speaker.Center.Value != pos || speaker.InstallationHeight.Value != height;
                    speaker.Center.Value = pos;
                    speaker.InstallationHeight.Value = height;

                    if (hasChange)
                    {
                        // Skipped quietly when no undo manager instance exists.
                        UndoManager.Instance?.TakeSnapshot();
                        await speaker.SendSpeakerSetting(ApplyParamsCommand.GetHashCode(), true);
                    }
                }).AddTo(localDisposable);
            }).AddTo(Disposable);
            // The closure reads the variable when it runs, so disposing the view model disposes
            // the set belonging to the last selected speaker.
            System.Reactive.Disposables.Disposable.Create(() => localDisposable.Dispose()).AddTo(Disposable);

            IsEditMode = stateModel.IsSpeakerEditMode
                .ToReadOnlyReactiveProperty().AddTo(Disposable);
            IsEditMode.Subscribe(x =>
            {
                var speaker = stateModel.CurrentSelectedSpeaker.Value;
            }).AddTo(Disposable);

            CloseCommand.Subscribe(() =>
            {
                // Closing switches the contextual panel back to the device list.
                stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.DeviceList;
            }).AddTo(Disposable);

            // Enabled by the marker collection's IsIssuable stream.
            AddCommand = projectModel.RoomDataModel.Value.RoomSpeakerMarkers.Value.IsIssuable
                .ToReactiveCommand().AddTo(Disposable);
            AddCommand.Subscribe(_ =>
            {
                projectModel.RoomDataModel.Value.RoomSpeakerMarkers.Value.AddSpeaker();
            }).AddTo(Disposable);

            // Has no can-execute source, so it is always enabled; it removes whichever speaker the
            // marker collection treats as selected.
            DeleteCommand.Subscribe(_ =>
            {
                projectModel.RoomDataModel.Value.RoomSpeakerMarkers.Value.RemoveSelectedSpeaker();
            }).AddTo(Disposable);
        }
    }
}
