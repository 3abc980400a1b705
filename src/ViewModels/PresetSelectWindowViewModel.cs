/*
 * Runs a preset dialog in save or recall mode. DialogParameterReceiver sets the mode from the
 * "mode" parameter and the entries from the "items" name list when the dialog opens. In recall
 * mode, choosing an entry closes the dialog with OK and the selected index. In save mode, choosing
 * an entry copies its name into InputPresetName and swaps the list view for the name-input view.
 * SaveCommand then closes with OK, the index and the entered name. CancelCommand closes with
 * Cancel and no parameters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DigitalMicrophoneManager.Models;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class PresetSelectWindowViewModel : DmmDialogViewModelBase
{
    // ReSharper disable once NotAccessedField.Global
    public ReactiveProperty<int> ViewRefreshCounter;

    public ReactiveProperty<string> TitleName { get; } = new ReactiveProperty<string>("Save Preset");
    public ReactiveProperty<int> SelectedIndex { get; } = new ReactiveProperty<int>(-1);
    public ReactiveProperty<Visibility> SelectWindowVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);
    public ReactiveProperty<Visibility> InputWindowVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

    public ReactiveProperty<string> InputPresetName { get; } = new ReactiveProperty<string>("");
    public ReactiveCommand SelectTextBlockCommand { get; } = new ReactiveCommand();
    public ReactiveCommand SaveCommand { get; } = new ReactiveCommand();
    public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
    public List<string>? PresetNames { get; set; }
    /// <summary>
    /// False until a "save" mode parameter arrives; a mode other than "save" or "recall" leaves the
    /// previous value in place.
    /// </summary>
    private bool _isSaveMode;

    public PresetSelectWindowViewModel(EditorStateModel stateModel) : base()
    {
        _ = stateModel.CurrentSelectedDevice.Value;
        ViewRefreshCounter = stateModel.ViewRefreshCounter.ToReactiveProperty().AddTo(Disposable);

        SelectTextBlockCommand.Subscribe(() =>
        {
            if (_isSaveMode)
            {
                if (PresetNames != null)
                {
                    // SelectedIndex must point into PresetNames here; selecting index 2 copies the
                    // third preset name into the input box as the default name to save under.
                    InputPresetName.Value = PresetNames[SelectedIndex.Value];
                }
                SelectWindowVisible.Value = Visibility.Collapsed;
                InputWindowVisible.Value = Visibility.Visible;
                return;
            }

            const ButtonResult result = ButtonResult.OK;
            var parameters = new DialogParameters
            {
                { "index", SelectedIndex.Value },
            };
            OnRequestClose(new DialogResult(result, parameters));
        }).AddTo(Disposable);

        SaveCommand.Subscribe(() =>
        {
            // A blank or whitespace-only name keeps the dialog open and returns no result.
            if (string.IsNullOrWhiteSpace(InputPresetName.Value))
            {
                return;
            }

            const ButtonResult result = ButtonResult.OK;
            var parameters = new DialogParameters
            {
                { "index", SelectedIndex.Value },
                { "presetName", InputPresetName.Value },
            };
            OnRequestClose(new DialogResult(result, parameters));
        }).AddTo(Disposable);

        CancelCommand.Subscribe(() =>
        {
            OnRequestClose(new DialogResult(ButtonResult.Cancel));
        }).AddTo(Disposable);

        DialogParameterReceiver = parameters =>
        {
            var mode = parameters.GetValue<string>("mode");
            if (mode == "save")
            {
                TitleName.Value = "Save Preset";
                _isSaveMode = true;
            }

            if (mode == "recall")
            {
                TitleName.Value = "Recall Preset";
                _isSaveMode = false;
            }

            // The names are copied into a list so that SelectedIndex from the view can index them
            // directly.
            var items = parameters.GetValue<IEnumerable<string>>("items");
            PresetNames = items.ToList();

            //対象のデバイスを再表示させ、現在のプリセット情報を反映させる
            ViewRefreshCounter.Value++;
        };
    }
}
