/*
 * Code-behind for the beam library settings panel. Each time ViewRefreshCounter emits, resetting
 * DataContext to the same view model forces the displayed bindings to refresh.
 */
using System;
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views;

public partial class BeamLibrarySettingsPanel
{
    public BeamLibrarySettingsPanel()
    {
        InitializeComponent();
        if (DataContext is not BeamLibrarySettingsPanelViewModel vm) return;
        vm.ViewRefreshCounter.Subscribe(_ =>
        {
            // Pathのみ更新
            DataContext = null;
            DataContext = vm;
        });
    }
}
