/*
 * Code-behind for the speaker settings view. Whenever a non-null speaker is selected, it resets
 * DataContext to the same view model so the combo boxes re-read their bindings.
 */
using System;
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views;

public partial class SpeakerSettingsControl
{
    public SpeakerSettingsControl()
    {
        InitializeComponent();
        if (DataContext is not SpeakerSettingsControlViewModel vm) return;
        vm.CurrentSelectedSpeaker.Subscribe(x =>
        {
            if (x == null)
            {
                return;
            }
            // ComboBoxのViewModelに差異があるので、ViewModelごと作り直して表示を更新する
            DataContext = null;
            DataContext = vm;
        });
    }
}
