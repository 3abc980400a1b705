/*
 * View model for a grid settings panel. It mirrors the editor's grid visibility both ways and
 * shows the room's grid interval as text in the current length unit, with a unit label. When the
 * text passes validation, it writes the edited text back to the room model and takes an undo
 * snapshot. Closing switches the shared contextual panel state to the device list. The room
 * subscriptions bind to the room model held in the project model at construction time.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Undo;
using DigitalMicrophoneManager.Views;
using Prism.Regions;
using System.ComponentModel.DataAnnotations;
using System.Reactive;

namespace DigitalMicrophoneManager.ViewModels
{
    public class GridSettingsControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        public GridSettingsControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
        {
            CloseCommand = new ReactiveCommand();
            
            // Two-way link with the editor state, so toggling here or elsewhere keeps both in
            // step.
            IsGridShowing = stateModel.IsGridShowing.ToReactivePropertyAsSynchronized(p => p.Value)
                .AddTo(Disposable);

            // Re-formats on any change of interval or unit, so switching units redisplays the same
            // length. The empty string shows only until both sources have given a value.
            GridIntervalText = Observable.CombineLatest(
                projectModel.RoomDataModel.Value.GridInterval,
                projectModel.RoomDataModel.Value.UnitOfLength,
                (x, unit) => x.ToString(unit))
                .ToReactiveProperty("")
                .SetValidateAttribute(() => GridIntervalText)
                .AddTo(Disposable);

            // Any unit other than these two gets an empty label.
            UnitOfLengthString = projectModel.RoomDataModel.Value.UnitOfLength
                .Select(x => x switch
                {
                    UnitOfLength.Millimeter => "(mm)",
                    UnitOfLength.Feet => "(feet)",
                    _ => "",
                })
                .ToReadOnlyReactiveProperty("")
                .AddTo(Disposable);


            // The command can run only while the text has no validation errors.
            ApplyTextBoxCommand = GridIntervalText.ObserveHasErrors.Select(x => !x).ToReactiveCommand();
            ApplyTextBoxCommand.Subscribe(() =>
            {
                // バリデーションエラーがなかったら入力値を適用する
                AdjustLengthValue(GridIntervalText, projectModel.RoomDataModel.Value.GridInterval, 
                    100d, 2000d, 
                    0.3, 6.6);
                // 値を適用しても四捨五入して表示が変わらない可能性があるので、UnitOfLengthが変わった時などに再び更新が走るようにここで変換してプロパティをセットしている
                projectModel.RoomDataModel.Value.GridInterval.Value = Length.FromString(GridIntervalText.Value, projectModel.RoomDataModel.Value.UnitOfLength.Value);
                // The snapshot is skipped when no undo manager instance exists.
                UndoManager.Instance?.TakeSnapshot();
            })
                .AddTo(Disposable);


            //-------------------------------------
            // Apply commands
            //-------------------------------------
            CloseCommand.Subscribe(() =>
            {
                // Closing only changes shared state; the host reacts to it.
                stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.DeviceList;
            })
                .AddTo(Disposable);
        }


        //--------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------

        public ReactiveProperty<bool> IsGridShowing { get; }

        /// <summary>
        /// These bounds repeat the ones passed to AdjustLengthValue, so change both together.
        /// </summary>
        [LengthValidation(100d, 2000d, 
            0.3, 6.6)]
        public ReactiveProperty<string> GridIntervalText { get; }
        public ReadOnlyReactiveProperty<string> UnitOfLengthString { get; }

        public ReactiveCommand ApplyTextBoxCommand { get; }

        public ReactiveCommand CloseCommand { get; }

        /// <summary>
        /// False tells Prism to drop this view and its view model from the region when deactivated.
        /// </summary>
        public bool KeepAlive => false;
    }
}
